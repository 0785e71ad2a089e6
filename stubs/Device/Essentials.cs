// Stands in for the phone (Android + MAUI's Android platform): MAUI Essentials' Android side, put in through Essentials'
// internal hooks (Preferences, SecureStorage, DeviceInfo, AppInfo, Connectivity, FileSystem, Geolocation, Geocoding,
// MediaPicker, Browser, Launcher, Map, TextToSpeech) and a Harmony patch of Permissions.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace RegistroHorario.Device;

static class Essentials
{
    static PhoneCore phone;

    public static void Install(PhoneCore p)
    {
        phone = p;
        Hook(typeof(Preferences), "SetDefault", new PreferencesStore(Path.Combine(p.DataDir, "shared_prefs")));
        Hook(typeof(SecureStorage), "SetDefault", new SecureStore(Path.Combine(p.DataDir, "secure_storage.json")));
        Hook(typeof(DeviceInfo), "SetCurrent", new Device());
        Hook(typeof(AppInfo), "SetCurrent", new App());
        Hook(typeof(Connectivity), "SetCurrent", p.Network);
        Hook(typeof(FileSystem), "SetCurrent", new Files());
        Hook(typeof(Geolocation), "SetDefault", new Gps());
        Hook(typeof(Geocoding), "SetCurrent", new Geocoder());
        Hook(typeof(MediaPicker), "SetDefault", new Camera());
        Hook(typeof(Browser), "SetDefault", new Opener());
        Hook(typeof(Launcher), "SetDefault", new Opener());
        Hook(typeof(Map), "SetDefault", new Maps());
        Hook(typeof(TextToSpeech), "SetDefault", new Speech());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
            .Invoke(null, [(Func<bool>)(() => p.Ui.IsMainThread), (Action<Action>)(a => p.Ui.Dispatch(a))]);
        PatchPermissions();
        PatchNetwork();
    }

    static void Hook(Type type, string method, object impl) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [impl]);

    static bool patched;
    static void PatchPermissions()
    {
        if (patched) return;
        patched = true;
        var harmony = new Harmony("registrohorario.device.permissions");
        var prefix = new HarmonyMethod(typeof(Essentials).GetMethod(nameof(PermissionPrefix), BindingFlags.Static | BindingFlags.NonPublic));
        var basePermission = typeof(Permissions.BasePlatformPermission);
        foreach (var name in new[] { "CheckStatusAsync", "RequestAsync" })
            harmony.Patch(basePermission.GetMethod(name), prefix: prefix);
        harmony.Patch(basePermission.GetMethod("ShouldShowRationale"), prefix: new HarmonyMethod(typeof(Essentials).GetMethod(nameof(NoRationale), BindingFlags.Static | BindingFlags.NonPublic)));
    }

    /// <summary>Without a network no request leaves the phone (once per process; the state is the process's).</summary>
    static void PatchNetwork()
    {
        if (AppContext.GetData("phone.network.patched") != null) return;
        AppContext.SetData("phone.network.patched", true);
        new Harmony("registrohorario.device.network").Patch(
            typeof(HttpMessageInvoker).GetMethod(nameof(HttpMessageInvoker.SendAsync), [typeof(HttpRequestMessage), typeof(CancellationToken)]),
            prefix: new HarmonyMethod(typeof(Essentials).GetMethod(nameof(OfflinePrefix), BindingFlags.Static | BindingFlags.NonPublic)));
    }

    static bool OfflinePrefix(HttpRequestMessage request, ref Task<HttpResponseMessage> __result)
    {
        if (AppContext.GetData("phone.offline") is not true) return true;
        // While the phone is offline, a request sent through HttpMessageInvoker.SendAsync fails at
        // once with this HttpRequestException and is never sent.
        __result = Task.FromException<HttpResponseMessage>(new HttpRequestException($"Unable to resolve host \"{request.RequestUri?.Host}\": No address associated with hostname"));
        return false;
    }

    static bool PermissionPrefix(object __instance, ref Task<PermissionStatus> __result)
    {
        // Each Essentials permission is answered at once, with no prompt, from the phone's denial
        // list by the permission class's name. The answer is Granted unless denied, so requesting
        // a permission changes nothing.
        __result = Task.FromResult(phone.Denies(__instance.GetType().Name) ? PermissionStatus.Denied : PermissionStatus.Granted);
        return false;
    }

    /// <summary>
    /// Android is never asked whether to show a rationale; the answer is always false.
    /// </summary>
    static bool NoRationale(ref bool __result) { __result = false; return false; }

    /// <summary>SharedPreferences: one JSON file per shared name, values kept as invariant text.</summary>
    sealed class PreferencesStore(string dir) : IPreferences
    {
        readonly object gate = new();
        string FileOf(string shared) => Path.Combine(Directory.CreateDirectory(dir).FullName, (string.IsNullOrEmpty(shared) ? "default" : shared) + ".json");
        Dictionary<string, string> Load(string shared) =>
            File.Exists(FileOf(shared)) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileOf(shared))) : new();
        void Save(string shared, Dictionary<string, string> values) => File.WriteAllText(FileOf(shared), JsonSerializer.Serialize(values));

        public bool ContainsKey(string key, string sharedName) { lock (gate) return Load(sharedName).ContainsKey(key); }
        public void Remove(string key, string sharedName) { lock (gate) { var v = Load(sharedName); v.Remove(key); Save(sharedName, v); } }
        public void Clear(string sharedName) { lock (gate) Save(sharedName, new()); }

        public void Set<T>(string key, T value, string sharedName)
        {
            lock (gate)
            {
                var v = Load(sharedName);
                if (value == null) v.Remove(key);
                else v[key] = value switch
                {
                    DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                    DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                    _ => Convert.ToString(value, CultureInfo.InvariantCulture),
                };
                Save(sharedName, v);
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName)
        {
            string text;
            lock (gate) if (!Load(sharedName).TryGetValue(key, out text)) return defaultValue;
            object value = typeof(T) == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                : typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            return (T)value;
        }
    }

    /// <summary>
    /// Values are kept as plain JSON text in one file, whereas MAUI's Android SecureStorage
    /// encrypts them with a key from the Android keystore.
    /// </summary>
    sealed class SecureStore(string file) : ISecureStorage
    {
        readonly object gate = new();
        Dictionary<string, string> Load() => File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
        public Task<string> GetAsync(string key) { lock (gate) return Task.FromResult(Load().GetValueOrDefault(key)); }
        public Task SetAsync(string key, string value)
        {
            ArgumentNullException.ThrowIfNull(value);
            lock (gate) { var v = Load(); v[key] = value; File.WriteAllText(file, JsonSerializer.Serialize(v)); }
            return Task.CompletedTask;
        }
        public bool Remove(string key) { lock (gate) { var v = Load(); var r = v.Remove(key); File.WriteAllText(file, JsonSerializer.Serialize(v)); return r; } }
        public void RemoveAll() { lock (gate) File.Delete(file); }
    }

    /// <summary>
    /// Every run reports the same fixed Pixel 7 on Android 14, whatever machine the code runs on.
    /// </summary>
    sealed class Device : IDeviceInfo
    {
        public string Model => "Pixel 7";
        public string Manufacturer => "Google";
        public string Name => "Phone stand-in";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    sealed class App : IAppInfo
    {
        public string PackageName => Android.App.AndroidHost.PackageName;
        public string Name => "RegistroHorario";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "1";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => phone.Note("opened: settings of " + PackageName);
    }

    sealed class Files : IFileSystem
    {
        public string CacheDirectory => Android.App.AndroidHost.CacheDir;
        public string AppDataDirectory => Android.App.AndroidHost.FilesDir;
        /// <summary>
        /// No file ships with the app here, so every package file is missing.
        /// OpenAppPackageFileAsync throws at once instead of returning a task that reads the app's
        /// assets.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    sealed class Gps : IGeolocation
    {
        /// <summary>
        /// Listening never starts and no location event is raised. A request's accuracy, timeout
        /// and token are ignored, and both reads return the phone's Fix stamped with the current
        /// time, or null when it has none.
        /// </summary>
        public bool IsListeningForeground => false;
        public bool IsEnabled => true;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Fix());
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
        public void StopListeningForeground() { }
        static Location Fix() => phone.Fix is { } f ? new Location(f.Latitude, f.Longitude, DateTimeOffset.Now) : null;
    }

    sealed class Geocoder : IGeocoding
    {
        /// <summary>
        /// No address or place is ever found, whereas MAUI asks Android's geocoder.
        /// </summary>
        public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) => Task.FromResult(Enumerable.Empty<Placemark>());
        public Task<IEnumerable<Location>> GetLocationsAsync(string address) => Task.FromResult(Enumerable.Empty<Location>());
    }

    sealed class Camera : IMediaPicker
    {
        public bool IsCaptureSupported => true;
        /// <summary>
        /// There is no camera: each capture writes a 640 by 480 light-grey JPEG to the cache and
        /// ignores the options. The picks and the video capture answer as if the user had
        /// cancelled.
        /// </summary>
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options)
        {
            if (phone.Denies("Camera")) throw new PermissionException("Camera permission was denied.");
            var path = Path.Combine(Android.App.AndroidHost.CacheDir, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg");
            using (var bitmap = new SKBitmap(640, 480))
            {
                bitmap.Erase(SKColors.LightGray);
                using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80);
                using var file = File.Create(path);
                data.SaveTo(file);
            }
            phone.Note("camera: took a photo " + path);
            return Task.FromResult(new FileResult(path));
        }
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options) => Task.FromResult<FileResult>(null);
    }

    sealed class Opener : IBrowser, ILauncher
    {
        /// <summary>
        /// Every URI counts as openable. Opening only notes the target for the phone and reports
        /// success; no app is started.
        /// </summary>
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) { phone.Note("opened: " + uri); return Task.FromResult(true); }
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) { phone.Note("opened: " + uri); return Task.FromResult(true); }
        public Task<bool> OpenAsync(OpenFileRequest request) { phone.Note("opened: " + request.File.FullPath); return Task.FromResult(true); }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    sealed class Maps : IMap
    {
        public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) { phone.Note(FormattableString.Invariant($"opened: map at {latitude},{longitude}")); return Task.CompletedTask; }
        public Task OpenAsync(Placemark placemark, MapLaunchOptions options) { phone.Note("opened: map at " + placemark); return Task.CompletedTask; }
        public async Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) { await OpenAsync(latitude, longitude, options); return true; }
        public async Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) { await OpenAsync(placemark, options); return true; }
    }

    sealed class Speech : ITextToSpeech
    {
        /// <summary>
        /// Nothing is spoken: the text is only noted, the options and token are ignored, and no
        /// locale is offered.
        /// </summary>
        public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult(Enumerable.Empty<Locale>());
        public Task SpeakAsync(string text, SpeechOptions options = null, CancellationToken cancelToken = default) { phone.Note("says: " + text); return Task.CompletedTask; }
    }
}

/// <summary>The network as the user sets it (online unless told offline).</summary>
sealed class Network : IConnectivity
{
    public Network() => AppContext.SetData("phone.offline", false);
    public bool Online { get; private set; } = true;
    /// <summary>
    /// Online always means Wi-Fi with internet access; there is no mobile or metered connection
    /// here.
    /// </summary>
    public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? [ConnectionProfile.WiFi] : [];
    public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    public void Set(bool online)
    {
        Online = online;
        AppContext.SetData("phone.offline", !online);
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}
