// Stand-in for FFImageLoading.Forms (not served here): CachedImage is a Forms view that keeps its source and
// placeholders; there is no image cache, so invalidating one does nothing. Nothing is drawn.
using System.Threading.Tasks;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All }
}

namespace FFImageLoading.Config
{
    public class Configuration { }
}

namespace FFImageLoading.Work
{
    public enum LoadingResult { MemoryCache, DiskCache, Internet, CompiledResource, ApplicationBundle, Stream }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger { }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        /// <summary>
        /// Source is never loaded here, so the view never switches to ErrorPlaceholder, which
        /// FFImageLoading shows when a load fails.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public bool DownsampleUseDipUnits { get; set; }
        public Aspect Aspect { get; set; }
        public CacheType? CacheType { get; set; }

        public static Task InvalidateCache(string key, CacheType cacheType, bool removeSimilar = false) => Task.CompletedTask;
    }
}
