using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;
using Xamarin.Forms;
using Xunit;

namespace eClinic.Tests
{
    /// <summary>
    /// Starts the app as stubs/Host does, in a folder of its own (documents, server database, print folder),
    /// with the dialogs' output captured and their answers read from the given input.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public string Dir { get; }
        public StringWriter Output { get; } = new StringWriter();
        readonly TextWriter originalOut = Console.Out;

        static AppSession()
        {
            // The app's outside servers are the ones on this machine (see Servers).
            Environment.SetEnvironmentVariable("ECLINIC_FTP_SERVER", Servers.FtpAddress);
            Environment.SetEnvironmentVariable("ECLINIC_SMTP_HOST", "localhost");
        }

        public AppSession(string dir = null)
        {
            Dir = dir ?? Directory.CreateTempSubdirectory("eclinic").FullName;
            Directory.CreateDirectory(Path.Combine(Dir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Dir);
            Environment.SetEnvironmentVariable("ECLINIC_SERVER_DB", Path.Combine(Dir, "server.db"));
            Environment.SetEnvironmentVariable("ECLINIC_PRINT_DIR", Path.Combine(Dir, "print"));
            Console.SetOut(Output);
            Answer();
        }

        static Dictionary<FieldInfo, object> pristine;

        /// <summary>The app's static state as a new process has it, its folders in this session's documents.</summary>
        void ResetStatics()
        {
            var fields = typeof(App).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsLiteral && !f.IsInitOnly);
            pristine ??= fields.ToDictionary(f => f, f => f.GetValue(null));
            ExecuteDB.connection_Local?.Close();
            string documents = Path.Combine(Dir, "Documents");
            string first = (string)pristine[typeof(PublicValue).GetField(nameof(PublicValue.var_PathClient_Folder))];
            foreach (var (field, value) in pristine)
                field.SetValue(null, value is string text && first != "" && text.StartsWith(first) ? documents + text.Substring(first.Length) : value);
            ExecuteDB.connection_Local = new SqliteConnection("Data Source=" + PublicValue.var_PathClientDB + ";");
        }

        /// <summary>A new start of the app: MainActivity is created, then started.</summary>
        public AppSession Start()
        {
            ResetStatics();
            Activity = new Droid.MainActivity();
            Activity.SendCreate();
            Activity.SendStart();
            return this;
        }

        /// <summary>The answers the user will give to the next dialogs, one a line.</summary>
        public AppSession Answer(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            return this;
        }

        public Droid.MainActivity Activity { get; private set; }

        /// <summary>Runs SQL on the server replacement's database: a test's own setup or check.</summary>
        public object Server(string sql)
        {
            using var connection = new SqliteConnection("Data Source=" + Path.Combine(Dir, "server.db"));
            connection.Open();
            using var command = new SqliteCommand(sql, connection);
            return command.ExecuteScalar();
        }

        public Page Shown => Application.Current.MainPage.Navigation.NavigationStack.Last();
        public T Page<T>() where T : Page => Assert.IsType<T>(Shown);
        public string Text => Output.ToString();

        /// <summary>A named view of the page shown.</summary>
        public T Find<T>(string name) where T : Element => Assert.IsAssignableFrom<T>(Shown.FindByName(name));

        /// <summary>A tap on a view, delivered to its tap recognizers.</summary>
        public static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        public void Tap(string name) => Tap(Find<View>(name));

        /// <summary>A tap on the page's icon with that ClassId.</summary>
        public void Icon(string classId) => Tap(Shown.Descendants().OfType<FFImageLoading.Forms.CachedImage>().First(x => x.ClassId == classId));

        /// <summary>A tap on the page's toolbar item at that place.</summary>
        public void Toolbar(int index) => ((IMenuItemController)Shown.ToolbarItems[index]).Activate();

        /// <summary>A tap on the page's toolbar item with that text.</summary>
        public void Toolbar(string text) => ((IMenuItemController)Shown.ToolbarItems.Single(x => x.Text == text)).Activate();

        /// <summary>The rows a grid of the page shows.</summary>
        public List<T> Rows<T>(string grid = "grdView") => Find<DevExpress.XamarinForms.DataGrid.DataGridView>(grid).Rows.Cast<T>().ToList();

        public void Dispose()
        {
            Console.SetOut(originalOut);
            ExecuteDB.connection_Local?.Close();
        }
    }
}
