/*
 * Android entry activity that colours the status bar, starts Firebase and checks for Google Play
 * services when created, then passes incoming intents on to the shared MAUI app. App-link VIEW
 * intents reach the MAUI application as a URI. A "changeState" extra is stored in preferences and
 * announced through MessagingCenter whenever the activity resumes.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Widget;
using RegistroHorario.Helpers;
using Microsoft.Maui.Storage;
using Firebase;
using AndroidX.AppCompat.App;
using Android.Graphics;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;
using Android.Runtime;
using RegistroHorario;

namespace RegistroHorario.Andrid
{
    /// <summary>
    /// SingleTop sends a relaunch to OnNewIntent on this instance instead of creating a new one.
    /// The listed configuration changes, such as rotation or dark mode, do not recreate the
    /// activity.
    /// </summary>
    [Activity(Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : RegistroHorario.MainActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#18311E"));
            FirebaseApp.InitializeApp(this);
            CheckForGoogleServices();
        }

        /// <summary>
        /// Shows a long toast when Play services are missing: the platform's own error text if the
        /// user can resolve the problem, a fixed message if not. Returns whether the services are
        /// available.
        /// </summary>
        private bool CheckForGoogleServices()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable (this);
            if(resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                if(Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Toast.MakeText(this, Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode), ToastLength.Long).Show();
                else
                    Toast.MakeText(this, "This device does not support Google Play Services", ToastLength.Long).Show();
                return false;
            }
            return true;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replacing Intent lets the following OnResume read the new extras instead of those of
            // the launch intent.
            Intent = intent;
            // MAUI leaves app links to the activity: a VIEW intent's URI goes to App.OnAppLinkRequestReceived.
            if (intent.Action == Intent.ActionView && intent.Data != null)
                Microsoft.Maui.Controls.Application.Current?.SendOnAppLinkRequestReceived(new System.Uri(intent.Data.ToString()));
        }

        protected override void OnResume()
        {
            base.OnResume();
            CheckIntent(Intent);
        }
        private void CheckIntent(Intent intent)
        {
            if (intent.HasExtra("changeState"))
            {
                string state = intent.GetStringExtra("changeState");
                // The extra is removed before acting, so a later resume with the same Intent does
                // not apply the state a second time.
                intent.RemoveExtra("changeState");
                Preferences.Set(AppSettings.ChangeState, state);
                MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, AppSettings.ChangeState);

            }
        }

        /// <summary>
        /// Left empty, so the back button never closes or leaves this activity.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
    }
}
