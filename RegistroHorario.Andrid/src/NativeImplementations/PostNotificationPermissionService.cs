using Android.OS;
using RegistroHorario.Helpers;

namespace RegistroHorario.Andrid.NativeImplementations;

/// <summary>
/// POST_NOTIFICATIONS is a runtime permission only from API 33; older versions always have it.
/// </summary>
public class PostNotificationPermissionService : IPostNotificationPermissionService
{
    public async Task<bool> CheckAndRequestPermissions()
    {
        if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
            return true;
        var status = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();
        if (status != PermissionStatus.Granted)
            status = await Permissions.RequestAsync<Permissions.PostNotifications>();
        return status == PermissionStatus.Granted;
    }
}
