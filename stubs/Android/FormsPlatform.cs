// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init sets Xamarin.Forms up to run with no screen (main-thread
// work runs at once, animations finish at once, named sizes, system styles), LoadApplication hands the app to the
// activity, and renderers hold the Android views a Forms view would be drawn with.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static Android.Content.Context Context { get; private set; }

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HeadlessResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class HeadlessDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed size and a scale of 1; Xamarin.Forms takes them from the device's display and
            /// density.
            /// </summary>
            public override Size PixelScreenSize => new Size(720, 1280);
            public override Size ScaledScreenSize => PixelScreenSize;
            public override double ScalingFactor => 1;
        }

        public class HeadlessResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    resources[key] = new Style(typeof(Label));
                return resources;
            }
        }

        /// <summary>A ticker the system keeps disabled, so every animation finishes at once.</summary>
        class FinishedTicker : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() => SendFinish();
            protected override void DisableTimer() { }
        }

        class HeadlessPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            /// <summary>
            /// Runs the action on the calling thread, which for StartTimer callbacks is a
            /// thread-pool thread; Xamarin.Forms queues it on the Android main thread.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new FinishedTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => BitConverter.ToString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", "");
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
                _ => 14
            };
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws here, where Xamarin.Forms returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);
            /// <summary>
            /// Callbacks run on thread-pool threads, not on the main thread as in Xamarin.Forms,
            /// and a slow one can overlap the next tick.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
            }
            public void QuitApplication() { }
            /// <summary>
            /// Always 0 by 0 here; Xamarin.Forms measures the view's native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        Page shown;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Show(application.MainPage);
            };
        }

        protected override void OnStart()
        {
            application?.SendStart();
            Show(application?.MainPage);
        }

        /// <summary>As the screen does: the page shown disappears and the new one appears, also on navigation.</summary>
        void Show(Page page)
        {
            if (page == shown) return;
            shown?.SendDisappearing();
            shown = page;
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (sender, e) => { e.Page.SendDisappearing(); navigation.CurrentPage.SendAppearing(); };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages) popped.SendDisappearing();
                    navigation.CurrentPage.SendAppearing();
                };
            }
            page?.SendAppearing();
        }
        protected override void OnResume() => application?.SendResume();

        /// <summary>What Android does to a running activity: create it, start it, bring it back to the foreground.</summary>
        public void SendCreate() => OnCreate(null);
        public void SendStart() => OnStart();
        public void SendResume() => OnResume();
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.ViewGroup ViewGroup { get; }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>Holds the Android view that stands for a Forms view.</summary>
    public class ViewRenderer : global::Android.Widget.FrameLayout, IVisualElementRenderer
    {
        public ViewRenderer(global::Android.Content.Context context) : base(context) { }
        public View Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public global::Android.Views.ViewGroup ViewGroup => this;
        public global::Android.Views.View Control { get; private set; }

        public void SetElement(View element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<View>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<View> e) { }

        protected void SetNativeControl(global::Android.Views.View control)
        {
            Control = control;
            AddView(control);
        }
    }

    /// <summary>A Forms WebView shown in an Android WebView that holds its HTML.</summary>
    public class WebViewRenderer : ViewRenderer
    {
        public WebViewRenderer(global::Android.Content.Context context) : base(context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            // Takes the HTML once, and only from an HtmlWebViewSource; a URL source or a later
            // change of Source is not followed, unlike the real renderer.
            SetNativeControl(new global::Android.Webkit.WebView(Context) { Html = ((e.NewElement as WebView)?.Source as HtmlWebViewSource)?.Html });
        }
    }

    public static class Platform
    {
        /// <summary>The renderer registered for the element's type (ExportRenderer), or the built-in one.</summary>
        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null && element is WebView) type = typeof(WebViewRenderer);
            // Casts to ViewRenderer and View, so a page, or a registered renderer not derived from
            // ViewRenderer, throws here; Xamarin.Forms has renderers for those.
            var renderer = (ViewRenderer)Activator.CreateInstance(type ?? typeof(ViewRenderer), Forms.Context);
            renderer.SetElement((View)element);
            return renderer;
        }
    }
}
