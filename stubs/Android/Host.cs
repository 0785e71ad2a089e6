// Stands in for .NET for Android: the phone's side of the stand-in, which the phone (stubs/Device) sets and reads.
// Set: Post (runs an action on the UI thread), DataDir (app data: files/, cache/, shared_prefs/) and ExternalStorageDir
// (Download/ below it), AndroidId, PackageName, SdkInt, Granted (the permissions the user granted), AnswerPermissions
// (the user's answer to a request; by default the state as it is), PlayServicesAvailable, CreatePlatformWindow (MAUI's
// window creation, run by MauiAppCompatActivity.OnCreate).
// Read: ToastShown, StatusBarColorChanged, ActivityStarted (from, intent, request code, -1 when no result is wanted),
// ActivityFinished, WidgetUpdated (a provider's widgets get new views); CurrentActivity. Drive: Launch(intent) creates
// the activity an intent names and runs OnCreate, OnStart, OnResume; Activity.PerformCreate/Start/Resume/NewIntent/
// BackPressed/ActivityResult run one step (answer a started-for-result activity with PerformActivityResult on the
// activity that started it); OfferDocument(path) gives the content URI a picker hands back for a file of the phone.
using Android.Content;
using Android.Content.PM;

namespace Android.App;

public static class AndroidHost
{
    public static Action<Action> Post { get; set; } = a => a();
    public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "android-data");
    public static string ExternalStorageDir { get; set; } = Path.Combine(Path.GetTempPath(), "android-sdcard");
    public static string FilesDir => Dir(DataDir, "files");
    public static string CacheDir => Dir(DataDir, "cache");
    public static string DownloadsDir => Dir(ExternalStorageDir, Android.OS.Environment.DirectoryDownloads);
    public static string AndroidId { get; set; } = Guid.NewGuid().ToString("N")[..16];
    public static string PackageName { get; set; } = "com.registrohorario.app";
    public static int SdkInt { get; set; } = 34;
    public static HashSet<string> Granted { get; } = new();
    public static Func<string[], Permission[]> AnswerPermissions { get; set; } =
        perms => perms.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
    public static bool PlayServicesAvailable { get; set; } = true;
    public static Action<Activity, Android.OS.Bundle> CreatePlatformWindow { get; set; }

    public static event Action<string, Android.Widget.ToastLength> ToastShown;
    public static event Action<Android.Graphics.Color> StatusBarColorChanged;
    public static event Action<Context, Intent, int> ActivityStarted;
    public static event Action<Activity> ActivityFinished;
    public static event Action<ComponentName, Android.Widget.RemoteViews> WidgetUpdated;

    internal static readonly List<Activity> Activities = new();
    public static Activity CurrentActivity => Activities.LastOrDefault();

    public static Activity Launch(Intent intent, Android.OS.Bundle savedInstanceState = null)
    {
        var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
        activity.Intent = intent;
        activity.PerformCreate(savedInstanceState);
        activity.PerformStart();
        activity.PerformResume();
        return activity;
    }

    public static Android.Net.Uri OfferDocument(string path) => ContentResolver.Register("com.android.providers.downloads.documents", "document/" + Guid.NewGuid().ToString("N"), path);

    static string Dir(string root, string name) => Directory.CreateDirectory(Path.Combine(root, name)).FullName;
    internal static void OnToast(string text, Android.Widget.ToastLength length) => ToastShown?.Invoke(text, length);
    internal static void OnStatusBarColor(Android.Graphics.Color color) => StatusBarColorChanged?.Invoke(color);
    internal static void OnActivityStarted(Context from, Intent intent, int requestCode) => ActivityStarted?.Invoke(from, intent, requestCode);
    internal static void OnActivityFinished(Activity activity) => ActivityFinished?.Invoke(activity);
    internal static void OnWidgetUpdated(ComponentName provider, Android.Widget.RemoteViews views) => WidgetUpdated?.Invoke(provider, views);
}
