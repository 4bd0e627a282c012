using Xamarin.Forms;

namespace eClinic
{
    /// <summary>
    /// The ad banner of a page's bottom row; AdBanner_Droid renders it with an AdMob AdView of this size.
    /// </summary>
    public class AdBanner : View
    {
        public enum Sizes { Standardbanner, LargeBanner, MediumRectangle, FullBanner, Leaderboard, SmartBannerPortrait }

        public Sizes Size { get; set; }
    }
}
