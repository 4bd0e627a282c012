// Stand-in for Android's part in starting the app: creates MainActivity, runs OnCreate, starts the app, and
// prints the page shown (its title and the navigation stack).
using System;
using System.Linq;
using Xamarin.Forms;

namespace eClinic.Host
{
    public static class Program
    {
        public static void Main()
        {
            // A phone always has its documents folder.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            var activity = new eClinic.Droid.MainActivity();
            activity.SendCreate();
            activity.SendStart();
            Console.WriteLine(Describe(Application.Current.MainPage));
        }

        /// <summary>"Shown: title (stack: page1 > page2)".</summary>
        public static string Describe(Page mainPage)
        {
            var stack = mainPage.Navigation.NavigationStack;
            var shown = stack.LastOrDefault() ?? mainPage;
            return "Shown: " + shown.GetType().Name + " \"" + shown.Title + "\" (stack: " + string.Join(" > ", stack.Select(p => p.GetType().Name)) + ")";
        }
    }
}
