/*
 * Android entry activity: records the display's pixel size in PublicValue, sets up cached images
 * and Xamarin.Forms, then loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using FFImageLoading.Forms.Platform;

namespace eClinic.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation keeps Android from recreating the activity on rotation,
    /// so a turn of the phone does not rerun OnCreate and reload App.
    /// </summary>
    [Activity(Label = "eClinic", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // App sizes every font and control from the display.
            PublicValue.var_WidthDevice = Resources.DisplayMetrics.WidthPixels;
            PublicValue.var_HeighDevice = Resources.DisplayMetrics.HeightPixels;

            CachedImageRenderer.Init(true);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
