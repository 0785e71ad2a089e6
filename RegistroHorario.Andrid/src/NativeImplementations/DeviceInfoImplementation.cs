using Android.Provider;

namespace RegistroHorario.Andrid.NativeImplementations;

/// <summary>
/// Pin is the device's Android ID, so it stays the same for this app on this device.
/// </summary>
public class DeviceInfoImplementation : RegistroHorario.Helpers.IDeviceInfo
{
    public string Pin => Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
}
