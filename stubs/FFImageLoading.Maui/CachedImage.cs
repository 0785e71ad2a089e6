// Stands in for FFImageLoading.Maui's CachedImage and SvgCachedImage: MAUI Images (SvgCachedImage kept in
// FFImageLoading.Maui, where the app's XAML looks for it).
namespace FFImageLoading.Maui;

public class CachedImage : Image
{
	public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

	public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
}

public class SvgCachedImage : CachedImage { }
