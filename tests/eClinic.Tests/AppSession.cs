using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

        /// <summary>The app's static state as a new process has it.</summary>
        static void ResetStatics()
        {
            ExecuteDB.connection_Local?.Close();
            foreach (var type in typeof(App).Assembly.GetTypes().Where(t => t.TypeInitializer != null && !t.IsGenericTypeDefinition))
                type.TypeInitializer.Invoke(null, null);
        }

        /// <summary>A new start of the app: MainActivity is created, then started.</summary>
        public AppSession Start()
        {
            ResetStatics();
            var activity = new Droid.MainActivity();
            activity.SendCreate();
            activity.SendStart();
            return this;
        }

        /// <summary>The answers the user will give to the next dialogs, one a line.</summary>
        public AppSession Answer(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            return this;
        }

        public Page Shown => Application.Current.MainPage.Navigation.NavigationStack.Last();
        public T Page<T>() where T : Page => Assert.IsType<T>(Shown);
        public string Text => Output.ToString();

        public void Dispose()
        {
            Console.SetOut(originalOut);
            ExecuteDB.connection_Local?.Close();
        }
    }
}
