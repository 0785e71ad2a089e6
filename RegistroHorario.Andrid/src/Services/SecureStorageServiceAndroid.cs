using Android.Content;
using RegistroHorario.Helpers;

namespace RegistroHorario.Andrid.Services;

/// <summary>
/// The secure store of the app's earlier (Xamarin.Essentials) version: shared preferences named
/// package + ".xamarinessentials". Conexion moves what it finds here into MAUI's SecureStorage.
/// A missing key reads as "", since the value is passed straight on to SecureStorage.SetAsync.
/// </summary>
public class SecureStorageServiceAndroid : ISecureStorageService
{
    static ISharedPreferences Store => Android.App.Application.Context.GetSharedPreferences(Android.App.Application.Context.PackageName + ".xamarinessentials", FileCreationMode.Private);

    public Task<string> GetAsync(string key) => Task.FromResult(Store.GetString(key, string.Empty));

    public bool Remove(string key)
    {
        var store = Store;
        if (store.GetString(key, null) == null)
            return false;
        return store.Edit().Remove(key).Commit();
    }

    public void RemoveAll() => Store.Edit().Clear().Commit();
}
