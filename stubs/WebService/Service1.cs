// Stand-in for the remote database service (a SOAP web service over SQL Server stored procedures) that the app
// calls as eClinic.Droid.WebService.Service1. It reads the "EXECUTE Proc @Name=value, ..." text the app sends
// into a procedure name and named values, and runs that procedure's own SQL (Procedures.sql) on a SQLite database
// with the values bound as SQL parameters. The database file is ECLINIC_SERVER_DB (default: eClinicServer.db in the
// user's local application data folder), created from Schema.sql on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace eClinic.Droid.WebService
{
    public class Service1
    {
        static readonly string Folder = AppContext.BaseDirectory;
        static Dictionary<string, string> procedures;

        static Service1() => SqliteFunction.RegisterFunction(typeof(DocSoTien));

        public static string DatabasePath => Environment.GetEnvironmentVariable("ECLINIC_SERVER_DB")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "eClinicServer.db");

        /// <summary>Runs a procedure and returns its rows as a JSON array text ("[]" when there are none).</summary>
        public string GetData(string sql, string password, string key) => Run(sql);

        /// <summary>Runs a procedure that writes.</summary>
        public void Execute(string sql, string unused, string password, string key) => Run(sql);

        /// <summary>The procedure's name and its named values: numbers, '...' and N'...' strings ('' stands for ').</summary>
        static (string Name, Dictionary<string, object> Values) Parse(string sql)
        {
            var call = Regex.Match(sql, @"^\s*EXEC(UTE)?\s+(\w+)\s*(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!call.Success) throw new FormatException("Not a procedure call: " + sql);
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var value = new Regex(@"\G\s*@(\w+)\s*=\s*(?:N?'((?:[^']|'')*)'|([-+]?\d+(?:\.\d+)?)|(NULL))\s*(,|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            string rest = call.Groups[3].Value;
            int at = 0;
            while (at < rest.Length && rest.Substring(at).Trim().Length > 0)
            {
                var m = value.Match(rest, at);
                if (!m.Success) throw new FormatException("Cannot read the values at: " + rest.Substring(at));
                object v = m.Groups[2].Success ? m.Groups[2].Value.Replace("''", "'")
                    : m.Groups[3].Success ? (m.Groups[3].Value.Contains('.') ? (object)double.Parse(m.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture) : long.Parse(m.Groups[3].Value))
                    : DBNull.Value;
                values[m.Groups[1].Value] = v;
                at = m.Index + m.Length;
            }
            return (call.Groups[2].Value, values);
        }

        /// <summary>The SQL of a procedure: "Name DieuKien" where that exists, else "Name".</summary>
        static string Procedure(string name, Dictionary<string, object> values)
        {
            if (procedures == null)
            {
                var found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var parts = Regex.Split(File.ReadAllText(Path.Combine(Folder, "Procedures.sql")), @"^-- @proc ", RegexOptions.Multiline);
                string shared = "";
                foreach (var part in parts.Skip(1).Reverse())
                {
                    int end = part.IndexOf('\n');
                    string body = part.Substring(end + 1);
                    // A header with no SQL of its own shares the next one's.
                    found[part.Substring(0, end).Trim()] = shared = body.Trim() == "" ? shared : body;
                }
                procedures = found;
            }
            values.TryGetValue("DieuKien", out var dieuKien);
            if (dieuKien != null && procedures.TryGetValue(name + " " + dieuKien, out var sql)) return sql;
            if (procedures.TryGetValue(name, out sql)) return sql;
            throw new InvalidOperationException("No procedure " + name + " @DieuKien=" + dieuKien);
        }

        static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + DatabasePath);
            connection.Open();
            using (var check = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE name='ThongSo'", connection))
            {
                if (Convert.ToInt64(check.ExecuteScalar()) == 0)
                    using (var create = new SqliteCommand(File.ReadAllText(Path.Combine(Folder, "Schema.sql")), connection))
                        create.ExecuteNonQuery();
            }
            return connection;
        }

        static string Run(string text)
        {
            var (name, values) = Parse(text);
            string sql = Procedure(name, values);
            using var connection = Open();
            using var transaction = connection.BeginTransaction();
            using var command = new SqliteCommand(sql, connection, transaction);
            // Every parameter is optional: one the caller did not send is NULL.
            foreach (Match p in Regex.Matches(sql, @"@(\w+)"))
                if (!command.Parameters.Contains("@" + p.Groups[1].Value))
                    command.Parameters.AddWithValue("@" + p.Groups[1].Value, values.TryGetValue(p.Groups[1].Value, out var v) ? v : DBNull.Value);
            string json;
            using (var reader = command.ExecuteReader())
                json = ToJson(reader);
            transaction.Commit();
            return json;
        }

        static string ToJson(SqliteDataReader reader)
        {
            using var buffer = new MemoryStream();
            using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartArray();
                while (reader.FieldCount > 0 && reader.Read())
                {
                    writer.WriteStartObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        writer.WritePropertyName(reader.GetName(i));
                        switch (reader.GetValue(i))
                        {
                            case long n: writer.WriteNumberValue(n); break;
                            case int n: writer.WriteNumberValue(n); break;
                            case double d: writer.WriteNumberValue(d); break;
                            case DBNull _: writer.WriteNullValue(); break;
                            case object o: writer.WriteStringValue(Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture)); break;
                        }
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            return Encoding.UTF8.GetString(buffer.ToArray());
        }
    }
}
