/*
 * Android entry activity, fixed to portrait and handling the listed configuration changes itself
 * rather than being recreated. Before base creation it registers a WebView handler mapping that
 * clears all cookies and web storage. After base creation it requests any missing
 * background-location permission and, from Android 13, any missing notification permission in a
 * single call.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Microsoft.Maui;
using RegistroHorario.Helpers;
using Application = Android.App.Application;
using Intent = Android.Content.Intent;
using Uri = Android.Net.Uri;

namespace RegistroHorario;

[Activity(Theme = "@style/Maui.SplashTheme", LaunchMode = LaunchMode.SingleTop,
	ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges =   ConfigChanges.ScreenSize
	                                                                         | ConfigChanges.Orientation
	                                                                         | ConfigChanges.UiMode
	                                                                         | ConfigChanges.ScreenLayout
	                                                                         | ConfigChanges.SmallestScreenSize
	                                                                         | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
	protected override void OnCreate(Bundle savedInstanceState)
	{
		// Runs when a WebView handler applies its mappings, so each web view connected after this
		// starts without cookies or stored web data.
		Microsoft.Maui.Handlers.WebViewHandler.Mapper.AppendToMapping("DeleteCookies", (handler, view) =>
		{
			global::Android.OS.Handler mainHandler = new(global::Android.OS.Looper.MainLooper!);

			Task.Run(() =>
			{
				// The clearing is posted to the main looper from a pool task, so it runs later on
				// the main thread rather than inside the mapping call.
				mainHandler.Post(() =>
				{
					global::Android.Webkit.CookieManager? instance = global::Android.Webkit.CookieManager.Instance;
					if (instance != null)
					{
						instance.RemoveAllCookie();
						global::Android.Webkit.WebStorage.Instance?.DeleteAllData();
					}
				});
			});
		});

		base.OnCreate(savedInstanceState);
		// Background location is requested on every launch until it is granted. It goes in one
		// request with the notification permission below, since a second request made while the
		// first is pending is dropped.
		var permissions = new List<string>();
		if (CheckSelfPermission(Android.Manifest.Permission.AccessBackgroundLocation) != Permission.Granted) {
			permissions.Add(Android.Manifest.Permission.AccessBackgroundLocation);
		}

		// PostNotifications is a runtime permission only from API 33, so the version check keeps
		// it out on older systems.
		if (OperatingSystem.IsAndroidVersionAtLeast(33) && CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted) {
			permissions.Add(Android.Manifest.Permission.PostNotifications);
		}
		if (permissions.Count > 0)
			this.RequestPermissions(permissions.ToArray(), 0);
	}
}
