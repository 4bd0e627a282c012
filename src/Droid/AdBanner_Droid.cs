/*
 * Shows the shared AdBanner element on Android as a Google Mobile Ads AdView. The AdView is sized
 * from the element's Size and given a listener that holds the renderer, and one ad is requested.
 * The listener class also handles taps on a cached image: it plays a short grow-and-shrink
 * animation, then opens the link read from PublicValue.
 */
using System;
using Android.Content;
using Android.Gms.Ads;
using Android.Views;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(eClinic.AdBanner), typeof(eClinic.Droid.AdBanner_Droid))]

namespace eClinic.Droid
{
    public class AdBanner_Droid : ViewRenderer
    {
        public AdBanner_Droid(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // OldElement is null only on first attachment, so the AdView is built and the ad
            // requested once, not on every element swap.
            if (e.OldElement == null)
            {
                AdView adView = new AdView(this.Context);

                // If Element is not an AdBanner, the as-cast yields null and reading Size throws.
                var adBanner = this.Element as AdBanner;

                // SmartBannerPortrait maps to SmartBanner, which fits its width to the screen, and
                // any unlisted size falls back to the standard Banner.
                switch (adBanner.Size)
                {
                    case AdBanner.Sizes.Standardbanner:
                        adView.AdSize = AdSize.Banner;
                        break;
                    case AdBanner.Sizes.LargeBanner:
                        adView.AdSize = AdSize.LargeBanner;
                        break;
                    case AdBanner.Sizes.MediumRectangle:
                        adView.AdSize = AdSize.MediumRectangle;
                        break;
                    case AdBanner.Sizes.FullBanner:
                        adView.AdSize = AdSize.FullBanner;
                        break;
                    case AdBanner.Sizes.Leaderboard:
                        adView.AdSize = AdSize.Leaderboard;
                        break;
                    case AdBanner.Sizes.SmartBannerPortrait:
                        adView.AdSize = AdSize.SmartBanner;                       
                        break;

                    default:
                        adView.AdSize = AdSize.Banner;
                        break;
                }


                adView.AdUnitId = "YOUR_AD_UNIT_ID";

                adView.AdListener =  new AdListener(this);
                var adRequestBuilder = new AdRequest.Builder(); 
                adView.LoadAd(adRequestBuilder.Build());

                // Makes the AdView the platform view that is drawn in place of the element.
                SetNativeControl(adView);
            }
        }
    }

    public class AdListener : Android.Gms.Ads.AdListener
    {
        /// <summary>
        /// Only one constructor is used per instance, so either mainActivity or adBanner_Droid is
        /// left null.
        /// </summary>
        MainActivity mainActivity;
        AdBanner_Droid adBanner_Droid;
        string var_LienKetQuangCaoBanner = ""; 
        public AdListener(MainActivity mainActivity)
        {
            this.mainActivity = mainActivity;
        }
        public AdListener(AdBanner_Droid adBanner_Droid)
        {
            this.adBanner_Droid = adBanner_Droid; 
        }

        /// <summary>
        /// The animation scales the image to 1.5 in 100 ms and back to 1 in 100 ms, and the link
        /// opens only after both steps finish.
        /// </summary>
        public async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var img = (CachedImage)sender;
                await img.ScaleTo(1.5, 100, Easing.CubicIn);
                await img.ScaleTo(1, 100, Easing.CubicOut);

                // The banner's link comes with the version check.
                var_LienKetQuangCaoBanner = PublicValue.var_LienKetBanner;
                // A malformed link makes the Uri constructor throw, and a non-CachedImage sender
                // fails the cast; the catch below absorbs both, so a tap cannot crash the app.
                Device.OpenUri(new Uri(var_LienKetQuangCaoBanner));
            }
            catch (Exception)
            {
            }
          
        }

    }
}
