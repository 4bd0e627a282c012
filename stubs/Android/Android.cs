// Stand-in for Android (Mono.Android), Java, AndroidX and Google Mobile Ads: the members the app's Android code
// calls, plain, so that it runs without a device. Assets are read from the Assets folder beside the program;
// printing writes the printed document's HTML to a file (see Android.Print).
using System;
using System.IO;

namespace Android.Runtime
{
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
}

namespace Android.OS
{
    public class Bundle { }
    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, Q = 29 }
    public static class Build
    {
        /// <summary>
        /// Fixed at Q (29); Android reports the device's API level.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Q; }
    }
    public static class Environment
    {
        public static string DirectoryDcim = "DCIM";
        /// <summary>The public folder of that name under the user's documents.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            // Under the user's documents and created here; Android's folder is on shared storage
            // and may not exist yet.
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}

namespace Java.Interop
{
    public interface IJavaObject { }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        /// <summary>
        /// Always adds "#", even for a null fragment, and encodes nothing; Android omits a null
        /// fragment and encodes the parts.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + "#" + fragment);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings { public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS"; }
}

namespace Android.Database
{
    public interface ICursor { }
}

namespace Android.Media
{
    public class MediaScannerConnection { }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }
}

namespace Android.Content.Res
{
    /// <summary>The display of a 720 by 1280 phone.</summary>
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public class AssetManager
    {
        /// <summary>Opens a file the app ships in its Assets folder.</summary>
        public Stream Open(string fileName) => System.IO.File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ConfigChanges { ScreenSize = 1024, Orientation = 128, UiMode = 512, ScreenLayout = 256, SmallestScreenSize = 2048 }
}

namespace Android.Content
{
    [Flags] public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent
    {
        public Intent(string action) { Action = action; }
        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
    }

    public class Context
    {
        public const string PrintService = "print";
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public Res.Resources Resources { get; } = new Res.Resources();
        /// <summary>
        /// Only writes the action and data out; Android starts the activity.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Console.WriteLine("Intent: " + intent.Action + " " + intent.Data);
        public virtual void SendBroadcast(Intent intent) { }
        /// <summary>
        /// Any name but the print service gives null here, and each call makes a new PrintManager;
        /// Android returns its services.
        /// </summary>
        public virtual object GetSystemService(string name) => name == PrintService ? new Android.Print.PrintManager() : null;
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace Android.Views
{
    public class View
    {
        public View(Android.Content.Context context) { Context = context; }
        public Android.Content.Context Context { get; }
    }

    public class ViewGroup : View
    {
        readonly System.Collections.Generic.List<View> children = new System.Collections.Generic.List<View>();
        public ViewGroup(Android.Content.Context context) : base(context) { }
        public void AddView(View child) => children.Add(child);
        /// <summary>
        /// A negative index throws here; Android gives null.
        /// </summary>
        public View GetChildAt(int index) => index < children.Count ? children[index] : null;
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Android.Content.Context context) : base(context) { }
    }
}

namespace Android.Print
{
    public class PrintAttributes { }

    /// <summary>What a WebView hands to printing: the HTML it shows.</summary>
    public class PrintDocumentAdapter
    {
        public PrintDocumentAdapter(string html) { Html = html; }
        public string Html { get; }
    }

    public class PrintManager
    {
        /// <summary>The folder printed documents go to: ECLINIC_PRINT_DIR, else "Print" under the user's documents.</summary>
        public static string Folder => System.Environment.GetEnvironmentVariable("ECLINIC_PRINT_DIR")
            ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Print");

        /// <summary>Writes the document to a new HTML file in the print folder and says where.</summary>
        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, printJobName + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".html");
            System.IO.File.WriteAllText(path, documentAdapter.Html);
            Console.WriteLine("Printed: " + path);
        }
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Android.Content.Context context) : base(context) { }
        public string Html { get; set; }
        public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter() => new Android.Print.PrintDocumentAdapter(Html);
    }
}

namespace Android.Graphics
{
    /// <summary>Keeps the picture's bytes as they are; no decoding or scaling.</summary>
    public class Bitmap
    {
        internal byte[] Data;
        public int Width { get; internal set; } = 1;
        public int Height { get; internal set; } = 1;
        public enum CompressFormat { Jpeg, Png, Webp }
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => src;
        public bool Compress(CompressFormat format, int quality, Stream stream) { stream.Write(Data, 0, Data.Length); return true; }
        public void Recycle() => Data = null;
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
        /// <summary>
        /// Keeps the whole array and never gives null; Android decodes just the bytes from offset
        /// for length and gives null for data it cannot decode.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => new Bitmap { Data = data };
        public static Bitmap DecodeStream(Stream stream, object outPadding, Options options)
        {
            // Always null with a 1 by 1 size, flag or not; Android reports the real size and
            // decodes the picture unless InJustDecodeBounds is set.
            options.OutWidth = options.OutHeight = 1;
            return null;
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(), LargeBanner = new AdSize(), MediumRectangle = new AdSize(),
            FullBanner = new AdSize(), Leaderboard = new AdSize(), SmartBanner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder { public AdRequest Build() => new AdRequest(); }
    }

    public class AdListener { }

    /// <summary>No ads are served here: the view keeps its settings and loads nothing.</summary>
    public class AdView : Android.Views.View
    {
        public AdView(Android.Content.Context context) : base(context) { }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public void LoadAd(AdRequest request) { }
    }
}
