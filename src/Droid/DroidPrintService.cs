/*
 * Prints a Xamarin.Forms WebView on Android. It builds the view's native renderer, takes the
 * Android WebView that is the renderer's first child, and passes that view's print adapter to the
 * system PrintManager as job "Forms-EZ-Print".
 */
using Android.Webkit;
using Android.Print;
using eClinic;
using eClinic.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(DroidPrintService))]
namespace eClinic.Droid
{
    public class DroidPrintService: IPrintService
    {
        public void Print(Xamarin.Forms.WebView viewToPrint)
        {
            Android.Webkit.WebView webView = Xamarin.Forms.Platform.Android.Platform.CreateRenderer(viewToPrint).ViewGroup.GetChildAt(0) as Android.Webkit.WebView;

            // With no native WebView, or below KitKat (API 19) where printing is absent, nothing
            // happens.
            if (webView != null)
            {
                // Check if the print api is supported
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
                {
                    PrintManager printManager = (PrintManager)Xamarin.Forms.Forms.Context.GetSystemService(Android.Content.Context.PrintService);

                    printManager.Print("Forms-EZ-Print", webView.CreatePrintDocumentAdapter(), null);

                }
            }
        }
    }
}
