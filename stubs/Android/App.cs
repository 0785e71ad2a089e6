// Stands in for .NET for Android: Android.App (activities, application, services and their manifest attributes).
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { public bool Exported { get; set; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute { public string[] Actions { get; } = actions; }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
        public string Resource { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Application : ContextWrapper
    {
        public static Context Context { get; private set; }
        public Application() => Context = this;
        public virtual void OnCreate() { }
    }

    public abstract class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
    }

    /// <summary>One screen. The phone runs its lifecycle through the Perform* methods.</summary>
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; } = new();
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() => Finish();
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void PerformCreate(Bundle savedInstanceState) { AndroidHost.Activities.Add(this); OnCreate(savedInstanceState); }
        public void PerformStart() => OnStart();
        public void PerformResume()
        {
            if (IsFinishing) return;
            AndroidHost.Activities.Remove(this);
            AndroidHost.Activities.Add(this);
            OnResume();
        }
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformBackPressed() => OnBackPressed();
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.OnActivityStarted(this, intent, requestCode);

        /// <summary>The phone's user answers (AndroidHost.AnswerPermissions); the answer comes back on the UI thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Every permission is put to AndroidHost.AnswerPermissions, even one already granted,
            // and a denial removes an earlier grant. Android instead reports permissions that are
            // already granted as granted without asking.
            var answers = AndroidHost.AnswerPermissions(permissions);
            for (int i = 0; i < permissions.Length; i++)
                if (answers[i] == Permission.Granted) AndroidHost.Granted.Add(permissions[i]); else AndroidHost.Granted.Remove(permissions[i]);
            AndroidHost.Post(() => OnRequestPermissionsResult(requestCode, permissions, answers));
        }

        /// <summary>
        /// Finish only removes the activity and tells the host. This stub has no OnPause, OnStop or
        /// OnDestroy to call, unlike Android, which takes a finishing activity through them.
        /// </summary>
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            AndroidHost.Activities.Remove(this);
            AndroidHost.OnActivityFinished(this);
        }
    }
}
