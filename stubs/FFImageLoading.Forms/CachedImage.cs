// Stand-in for FFImageLoading.Forms (CachedImage), written from this app's calls only:
// a plain Xamarin.Forms Image; there is no download cache or downsampling.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }
    }
}

namespace FFImageLoading
{
    /// <summary>Placeholder: the app only imports this namespace.</summary>
    public static class ImageLoadingPlaceholder { }
}

namespace FFImageLoading.Work
{
    /// <summary>Placeholder: the app only imports this namespace.</summary>
    public static class WorkPlaceholder { }
}

namespace FFImageLoading.Cache
{
    /// <summary>Placeholder: the app only imports this namespace.</summary>
    public static class CachePlaceholder { }
}
