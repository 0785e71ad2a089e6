// Stands in for .NET for Android: the AndroidX bindings it is used with (Xamarin.AndroidX.AppCompat, Xamarin.AndroidX.Core).
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}

namespace AndroidX.Core.Content
{
    /// <summary>Shares files of the roots that Resources/xml/file_paths.xml declares as content URIs.</summary>
    public class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = file.AbsolutePath;
            foreach (var (name, root) in new[] { ("files", AndroidHost.FilesDir), ("cache", AndroidHost.CacheDir), ("downloads", AndroidHost.DownloadsDir) })
                if (path.StartsWith(root + "/"))
                    return ContentResolver.Register(authority, name + "/" + string.Join('/', Path.GetRelativePath(root, path).Split('/').Select(System.Uri.EscapeDataString)), path);
            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
        }
    }
}
