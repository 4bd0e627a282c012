namespace eClinic.Droid.WebService
{
    public class Service1
    {
        public string GetData(string sql, string password, string key) => "[]";
        public void Execute(string sql, string x, string password, string key) { }
    }
}
