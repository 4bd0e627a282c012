/*
 * Keeps one shared SQLite connection to the local database file and sends remote SQL through a web
 * service object. Every local query or command goes through SelectSQLite or ExecuteSQLite, which
 * call ConnectSQLite when the connection is closed. ConnectSQLite makes sure a usable file exists
 * before opening it. A missing or tiny file is replaced from the bundled asset by CopyDB, and a
 * file without the expected table is replaced by DownloadDB. Both paths reopen the same connection
 * once the file has been rewritten.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Mono.Data.Sqlite;
using System;
using System.Data;
using System.Net;
using Xamarin.Forms;

namespace eClinic
{
    class ExecuteDB
    {
        /// <summary>
        /// Scratch SQL text used by ConnectSQLite; methods that take a parameter of the same name
        /// use the parameter instead.
        /// </summary>
        public static string strSQL;
        public static eClinic.Droid.WebService.Service1 WR = new eClinic.Droid.WebService.Service1();
        /// <summary>
        /// The single connection all local methods share. It is built when the type is first used,
        /// from the path in PublicValue at that moment, and opened later by ConnectSQLite.
        /// </summary>
        public static SqliteConnection connection_Local = new SqliteConnection(string.Format("Data Source={0};", PublicValue.var_PathClientDB));

        /// <summary>
        /// Returns an empty string on success or the exception message on failure. Whatever Execute
        /// returns is discarded, so callers learn only whether the call threw.
        /// </summary>
        public static string ExecuteSQLServer(string strSQL, Page page = null)
        {
            string var_Loi = "";
            try
            {
                WR.Execute(strSQL, "", "YOUR_SQL_PASSWORD", "YOUR_APP_KEY");
            }
            catch (Exception ex)
            {
                var_Loi = ex.Message;
            }
            return var_Loi;
        }

        /// <summary>
        /// Hands back the service result unchanged and does not catch exceptions; callers turn it
        /// into text with ToString and parse it as JSON.
        /// </summary>
        public static Object SelectSQLServer(String pStrSelect, Page page = null)
        {
            return WR.GetData(pStrSelect, "YOUR_SQL_PASSWORD", "YOUR_APP_KEY");
        }

        #region SQLite
        public static void ConnectSQLite()
        {
            if (System.IO.File.Exists(PublicValue.var_PathClientDB))
            {
                System.IO.FileInfo info = new System.IO.FileInfo(PublicValue.var_PathClientDB);
                // A file under 5000 bytes is treated as unusable and replaced by the bundled copy.
                // CopyDB reconnects through this method, so the return skips the rest.
                if (info.Length < 5000)
                {
                    if (System.IO.File.Exists(PublicValue.var_PathClientDB))
                    {
                        System.IO.File.Delete(PublicValue.var_PathClientDB);
                    }
                    ExecuteDB.CopyDB(PublicValue.var_PathClientDB);
                    return;
                }
                try
                {
                    // Nothing happens when the connection is already open. Otherwise it is opened
                    // and checked for table tbPhienBan02, and a fresh copy is downloaded from the
                    // server if the table is missing.
                    if (ExecuteDB.connection_Local.State == ConnectionState.Closed)
                    {
                        ExecuteDB.connection_Local.Open();
                        strSQL = " SELECT name FROM sqlite_master WHERE name='tbPhienBan02'";
                        SqliteDataReader reader = SelectSQLite(strSQL);
                        bool coBang = reader.HasRows;
                        // The reader holds the shared connection, so it is closed before
                        // DownloadDB closes and reopens that connection.
                        reader.Close();
                        if (!coBang)
                        {
                            ExecuteDB.DownloadDB(PublicValue.var_PathServerDB, PublicValue.var_PathClientDB);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure to open or query the file also falls back to the server copy.
                    ExecuteDB.DownloadDB(PublicValue.var_PathServerDB, PublicValue.var_PathClientDB);
                }
            }
            else
            {
                // With no file yet, the asset is written first; CopyDB then calls back here, finds
                // the file and opens it.
                ExecuteDB.CopyDB(PublicValue.var_PathClientDB);
            }
        }

        public static SqliteDataReader SelectSQLite(string strSQL)
        {
            try
            {
                // The connection is opened on first use, and ConnectSQLite may replace the file
                // before that.
                if (ExecuteDB.connection_Local.State == ConnectionState.Closed)
                {
                    ExecuteDB.ConnectSQLite();
                }
                SqliteCommand cmd = new SqliteCommand(strSQL, connection_Local);
                // The caller must close the returned reader before the next command on the shared
                // connection, as the shown callers do.
                SqliteDataReader output = cmd.ExecuteReader();
                return output;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string ExecuteSQLite(String strSQL)
        {
            string output = "";
            try
            {
                if (ExecuteDB.connection_Local.State == ConnectionState.Closed)
                {
                    ExecuteDB.ConnectSQLite();
                }
                SqliteCommand cmd = new SqliteCommand(strSQL, ExecuteDB.connection_Local);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;
            }
            catch (Exception e)
            {
                // The result reads as the message, then " : ", then the statement that failed.
                output = e.Message + " : " + strSQL;
            }
            return output;
        }

        public static void CopyDB(string pPathDes)
        {
            // Copies the eClinic.db asset to the destination 2048 bytes at a time; FileMode.Create
            // truncates any file already there.
            using (var reader = new System.IO.BinaryReader(Android.App.Application.Context.Assets.Open("eClinic.db")))
            {
                using (var writer = new System.IO.BinaryWriter(new System.IO.FileStream(pPathDes, System.IO.FileMode.Create)))
                {
                    // create a buffer and read a chunk to it 
                    byte[] buffer = new byte[2048];
                    int length;
                    while ((length = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // write the chunk out 
                        writer.Write(buffer, 0, length);
                    }
                }
            }
            // ConnectSQLite now finds the file and opens it, unless the copy is under 5000 bytes.
            ExecuteDB.ConnectSQLite();
        }

        public static void DownloadDB(string pPathSoure, string pPathDes)
        {
            try
            {
                // The folder is created first because DownloadFile does not create missing
                // folders.
                if (!System.IO.Directory.Exists(PublicValue.var_PathClient_Folder))
                {
                    System.IO.Directory.CreateDirectory(PublicValue.var_PathClient_Folder);
                }
                using System.Net.WebClient Client = new System.Net.WebClient();
                Client.Credentials = new System.Net.NetworkCredential(PublicValue.var_UserFTP, PublicValue.var_PassFTP);
                Client.DownloadFile(pPathSoure, pPathDes);
                CompletedDB(Client, null);
            }
            catch (Exception)
            {
                using System.Net.WebClient Wc = new System.Net.WebClient();
                Wc.Credentials = new System.Net.NetworkCredential(PublicValue.var_UserFTP, PublicValue.var_PassFTP);
                Wc.DownloadFile(new System.Uri(pPathSoure), pPathDes);
                CompletedDB(Wc, null);
            }
        }

        // The download is synchronous and replaced the file under the open connection, so the
        // connection is opened again on the new file.
        private static void CompletedDB(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ExecuteDB.connection_Local.Close();
            ExecuteDB.connection_Local.Open();
        }

        #endregion

    }
}
