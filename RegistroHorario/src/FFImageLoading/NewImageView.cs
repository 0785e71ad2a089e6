/*
 * Cached image that downsamples to its view size only on Android.
 */
using FFImageLoading.Maui;

namespace RegistroHorario.FFImageLoading;

public class NewImageView : CachedImage
{
    public NewImageView()
    {
        DownsampleToViewSize = (Device.RuntimePlatform == Device.Android);
    }
}
