/*
 * iOS application delegate: builds the MAUI app through MauiProgram, asks the shared App to resume
 * whenever the app becomes active or returns to the foreground, and hands home-screen quick
 * actions to the main page view model's Autostart. Only the five shortcut types defined in
 * AppSettings are forwarded; any other type is ignored.
 */
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using RegistroHorario.ViewModels;
using UIKit;

namespace RegistroHorario
{
    [Register("AppDelegate")]
	public class AppDelegate : MauiUIApplicationDelegate
	{
		protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

		public override void OnActivated(UIApplication application)
		{
			// Both this and WillEnterForeground fire when the app comes back from the background,
			// so OnResume can run twice for one return.
			Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => ((RegistroHorario.App)App.Current).OnResume());
		}

		public override void WillEnterForeground(UIApplication application)
		{
			Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => ((RegistroHorario.App)App.Current).OnResume());
		}

		public override void PerformActionForShortcutItem(UIApplication application, UIApplicationShortcutItem shortcutItem, UIOperationHandler completionHandler)
		{
			var viewModel = App.Services.GetRequiredService<MainPageViewModel>();
			if (viewModel != null)
			{
				if (shortcutItem?.Type == AppSettings.ContinueShortcutSiri || shortcutItem?.Type == AppSettings.PauseShortcutSiri
					|| shortcutItem?.Type == AppSettings.PlayShortcutSiri || shortcutItem?.Type == AppSettings.StopShortcutSiri
					|| shortcutItem?.Type == AppSettings.TimeShortcutSiri)
					viewModel.Autostart(shortcutItem?.Type);
			}
		}
	}
}
