// Stands in for .NET for Android: the Android-only pieces of .NET MAUI (MauiApplication, MauiAppCompatActivity, Platform.CurrentActivity).
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui
{
    /// <summary>The Android application: OnCreate builds the MauiApp and creates the MAUI application from its services.</summary>
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) => Current = this;

        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; protected set; }
        public IApplication Application { get; protected set; }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    /// <summary>The activity that shows the MAUI window; the phone creates the window (AndroidHost.CreatePlatformWindow).</summary>
    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AndroidHost.CreatePlatformWindow?.Invoke(this, savedInstanceState);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class AndroidPlatform
    {
        extension(Platform)
        {
            /// <summary>The activity in the foreground.</summary>
            public static Activity CurrentActivity => AndroidHost.CurrentActivity;
        }
    }
}
