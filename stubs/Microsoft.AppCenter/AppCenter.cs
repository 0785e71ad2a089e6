// Stands in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes:
// there is no App Center backend here; errors the app reports are written to the log.
using System.Diagnostics;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		// Nothing to connect to: the services need no setup.
		public static void Start(string appSecret, params Type[] services) { }
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static void TrackError(Exception exception)
		{
			Console.Error.WriteLine($"[AppCenter] TrackError: {exception}");
			Debug.WriteLine($"[AppCenter] TrackError: {exception}");
		}
	}
}
