// Stands in for .NET for Android: the Firebase and Play-services bindings it is used with (Xamarin.Firebase.Common, Xamarin.GooglePlayServices.Base).
using Android.App;
using Android.Content;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public const string DefaultAppName = "[DEFAULT]";
        public static FirebaseApp Instance { get; private set; }
        public string Name { get; } = DefaultAppName;

        /// <summary>Initialises the default app once; later calls return it.</summary>
        public static FirebaseApp InitializeApp(Context context) => Instance ??= new FirebaseApp();
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    /// <summary>Whether Play services are on the phone is the phone's to say (AndroidHost.PlayServicesAvailable).</summary>
    public sealed class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new();
        public int IsGooglePlayServicesAvailable(Context context) => AndroidHost.PlayServicesAvailable ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
        public bool IsUserResolvableError(int errorCode) => errorCode is 1 or 2 or 3 or 9;
        public string GetErrorString(int errorCode) => errorCode switch
        {
            0 => "SUCCESS", 1 => "SERVICE_MISSING", 2 => "SERVICE_VERSION_UPDATE_REQUIRED", 3 => "SERVICE_DISABLED", 9 => "SERVICE_INVALID", _ => "UNKNOWN_ERROR_CODE"
        };
    }
}
