// Stand-in for Acr.UserDialogs (not served here): there is no screen, so each dialog writes its title and
// message to standard output and reads its answer from standard input (no input: cancel).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        static void Show(string kind, string title, string message) => Console.WriteLine("[" + kind + "] " + title + ": " + message);

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Show("Alert", title, message);
            return null;
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Show("Alert", title, message);
            return Task.CompletedTask;
        }

        /// <summary>True when the answer is the OK text, "y" or "yes".</summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            Show("Confirm", title, message + " [" + okText + "/" + cancelText + "]");
            var answer = Console.In.ReadLine()?.Trim();
            return Task.FromResult(answer != null && (answer.Equals(okText, StringComparison.OrdinalIgnoreCase)
                || answer.Equals("y", StringComparison.OrdinalIgnoreCase) || answer.Equals("yes", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The button whose number (from 1) or text is answered; otherwise the cancel text.</summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            Show("ActionSheet", title, string.Join(", ", Array.ConvertAll(buttons, b => (Array.IndexOf(buttons, b) + 1) + ". " + b)));
            var answer = Console.In.ReadLine()?.Trim();
            if (int.TryParse(answer, out int number) && number >= 1 && number <= buttons.Length) return Task.FromResult(buttons[number - 1]);
            return Task.FromResult(Array.Find(buttons, b => b == answer) ?? cancel);
        }
    }
}
