// Stands in for .NET for Android: Android.Content (contexts, intents, content resolver, shared preferences) and Android.Content.PM.
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Database;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Exported { get; set; }
    }

    public class BroadcastReceiver : Context { }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, NewTask = 0x10000000 }

    public enum FileCreationMode { Private = 0 }

    public abstract class Context
    {
        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;
        public string PackageName => AndroidHost.PackageName;
        public ContentResolver ContentResolver { get; } = new();
        public Java.IO.File FilesDir => new(AndroidHost.FilesDir);
        public Java.IO.File CacheDir => new(AndroidHost.CacheDir);

        public void StartActivity(Intent intent) => AndroidHost.OnActivityStarted(this, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public Permission CheckSelfPermission(string permission) => AndroidHost.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        /// <summary>
        /// The mode is ignored, and each call loads a new object from the file, so edits that
        /// another object has not committed are not seen. Android instead hands out one shared
        /// instance per name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Path.Combine(AndroidHost.DataDir, "shared_prefs", name + ".xml"));
    }

    public class ContextWrapper : Context { }

    public sealed class ComponentName
    {
        /// <summary>
        /// The context is ignored and only the class name is kept, unlike Android, which also
        /// records the package.
        /// </summary>
        public ComponentName(Context pkg, Java.Lang.Class cls) => ClassName = cls.Name;
        public string ClassName { get; }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(Context packageContext, System.Type type) => ActivityType = type;

        public string Action { get; set; }
        /// <summary>The activity class the intent names (its component).</summary>
        public System.Type ActivityType { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories { get; } = new List<string>();
        public Android.OS.Bundle Extras { get; } = new();

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public string GetStringExtra(string name) => Extras.GetValueOrDefault(name) as string;
        public void RemoveExtra(string name) => Extras.Remove(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }

    /// <summary>Content URIs of this phone: each one names a file (FileProvider URIs, documents a picker hands back).</summary>
    public class ContentResolver
    {
        static readonly Dictionary<string, string> files = new();

        internal static Android.Net.Uri Register(string authority, string path, string file)
        {
            var uri = Android.Net.Uri.Parse($"content://{authority}/{path}");
            lock (files) files[uri.ToString()] = Path.GetFullPath(file);
            return uri;
        }

        static string FileOf(Android.Net.Uri uri)
        {
            lock (files)
                return uri.Scheme == "file" ? uri.Path : files.TryGetValue(uri.ToString(), out var f) ? f : throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(FileOf(uri));

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var file = new FileInfo(FileOf(uri));
            var row = new Dictionary<string, string> { [Android.Provider.OpenableColumns.DisplayName] = file.Name, [Android.Provider.OpenableColumns.Size] = file.Length.ToString() };
            return new Cursor((projection ?? row.Keys.ToArray()).Select(c => (c, row.GetValueOrDefault(c))).ToArray());
        }

        sealed class Cursor((string Column, string Value)[] row) : ICursor
        {
            public bool MoveToFirst() => true;
            public int GetColumnIndex(string columnName) => Array.FindIndex(row, c => c.Column == columnName);
            public string GetString(int columnIndex) => row[columnIndex].Value;
            public void Close() { }
            public void Dispose() { }
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
    }

    /// <summary>An XML file under shared_prefs, as Android keeps them.</summary>
    sealed class SharedPreferences(string file) : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly XElement map = File.Exists(file) ? XElement.Load(file) : new XElement("map");
        XElement Entry(string key) => map.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == key);

        public string GetString(string key, string defValue) => Entry(key)?.Value ?? defValue;
        /// <summary>
        /// The editor is the preferences object itself, so a PutString or Remove shows in GetString
        /// before Commit. On Android, editor changes show only after commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        /// <summary>
        /// A null value is stored as an empty entry, which GetString returns as "", unlike Android,
        /// where putString with null removes the key.
        /// </summary>
        public ISharedPreferencesEditor PutString(string key, string value) { Remove(key); map.Add(new XElement("string", new XAttribute("name", key), value)); return this; }
        public ISharedPreferencesEditor Remove(string key) { Entry(key)?.Remove(); return this; }
        public ISharedPreferencesEditor Clear() { map.RemoveNodes(); return this; }
        public bool Commit() { Directory.CreateDirectory(Path.GetDirectoryName(file)); map.Save(file); return true; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}
