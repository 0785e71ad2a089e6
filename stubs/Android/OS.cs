// Stands in for .NET for Android: Android, Android.OS, Android.Provider, Android.Net, Android.Runtime, Android.Views, Android.Widget, Android.Webkit, Android.Appwidget.
using Android.App;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public class Bundle : Dictionary<string, object> { }

    public interface IBinder { }

    public enum BuildVersionCodes { M = 23, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidHost.SdkInt;
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new(Path.Combine(AndroidHost.ExternalStorageDir, type));
    }

    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new();
    }

    /// <summary>Posts to the looper's thread; the main looper is the phone's UI thread.</summary>
    public class Handler(Looper looper)
    {
        public Looper Looper { get; } = looper;
        /// <summary>
        /// Post always returns true and hands the action to AndroidHost.Post, which by default runs
        /// it at once. Android instead queues it on the looper and returns before it runs.
        /// </summary>
        public bool Post(Action action) { AndroidHost.Post(action); return true; }
    }
}

namespace Android.Provider
{
    public static class OpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Only android_id has a value here. Every other setting reads as null, whereas Android
            /// returns the value the device holds.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? AndroidHost.AndroidId : null;
        }
    }
}

namespace Android.Net
{
    public abstract class Uri
    {
        public abstract string Scheme { get; }
        public abstract string Path { get; }
        public string LastPathSegment => Path?.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

        /// <summary>
        /// Parse builds a System.Uri, so a relative or malformed string throws UriFormatException.
        /// Android's Uri.parse accepts such strings without throwing.
        /// </summary>
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => Parse(new System.Uri(file.AbsolutePath).AbsoluteUri);

        sealed class StringUri(string text) : Uri
        {
            readonly System.Uri uri = new(text);
            public override string Scheme => uri.Scheme;
            public override string Path => System.Uri.UnescapeDataString(uri.AbsolutePath);
            public override string ToString() => text;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { public bool AllMembers { get; set; } }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.Views
{
    public sealed class Window
    {
        public Android.Graphics.Color StatusBarColor { get; private set; }
        public void SetStatusBarColor(Android.Graphics.Color color) { StatusBarColor = color; AndroidHost.OnStatusBarColor(color); }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A layout's views as another process (the home screen) draws them: the texts set on them, in the order set.</summary>
    public class RemoteViews
    {
        /// <summary>
        /// Both arguments are dropped. Only the texts set by view id are kept, and a later text for
        /// the same id replaces the earlier one.
        /// </summary>
        public RemoteViews(string packageName, int layoutId) { }
        public Dictionary<int, string> Texts { get; } = new();
        public void SetTextViewText(int viewId, string text) => Texts[viewId] = text;
    }

    public sealed class Toast
    {
        string text;
        ToastLength duration;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new() { text = text, duration = duration };
        public void Show() => AndroidHost.OnToast(text, duration);
    }
}

namespace Android.Webkit
{
    /// <summary>The phone's web view cookies: it shows no web pages, so it holds none.</summary>
    public sealed class CookieManager
    {
        public static CookieManager Instance { get; } = new();
        public void RemoveAllCookie() { }
    }

    /// <summary>The web view's storage (local storage, databases) under the app's data.</summary>
    public sealed class WebStorage
    {
        public static WebStorage Instance { get; } = new();
        public void DeleteAllData()
        {
            var dir = Path.Combine(AndroidHost.DataDir, "app_webview");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}

namespace Android.Appwidget
{
    /// <summary>The home screen's widgets: an update goes to every widget of the provider the phone shows.</summary>
    public sealed class AppWidgetManager
    {
        static readonly AppWidgetManager instance = new();
        public static AppWidgetManager GetInstance(Context context) => instance;
        public void UpdateAppWidget(ComponentName provider, Android.Widget.RemoteViews views) => AndroidHost.OnWidgetUpdated(provider, views);
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
    }
}
