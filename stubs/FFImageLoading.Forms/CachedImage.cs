// Replacement for FFImageLoading.Forms (not served for this framework): only the members the
// app uses. The image is a Forms Image; DownsampleToViewSize is kept for the renderer.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An Image that can be scaled down to the size of its view when decoded.
    /// </summary>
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

namespace FFImageLoading.Forms.Platform
{
    /// <summary>
    /// Platform start-up hook; a Forms Image needs no renderer of its own.
    /// </summary>
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
