/*
 * Drives the main time-recording screen: it binds to a MainPageViewModel taken from the app's
 * service container and forwards lifecycle events, messages and taps to it. On each appearance it
 * refreshes the current state, optionally reads the user name aloud and fetches a location, then
 * registers MessagingCenter handlers for state reloads, profile updates, shortcut start actions,
 * state-change actions and camera mode. A state-change action arrives as a string kept in
 * Preferences, so the page both listens for the message and checks the stored value directly.
 * Menus for Siri shortcuts and confirmation settings, and a tap that offers to sync pending
 * records, finish the page.
 */
using RegistroHorario.Data;
using System;
using RegistroHorario.Conexion;
using RegistroHorario.Converters;
using RegistroHorario.Helpers;
using RegistroHorario.Models;
using RegistroHorario.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RegistroHorario.Jobs;
using RegistroHorario.Resx;
using Application = Microsoft.Maui.Controls.Application;

namespace RegistroHorario
{
     [DesignTimeVisible(true)]
     public partial class MainPage
     {
          private readonly IPostNotificationPermissionService _postNotificationPermissionService;
          /// <summary>
          /// Last size seen by OnSizeAllocated; both start at zero, so the first non-zero
          /// allocation always counts as a change.
          /// </summary>
          private double width;
          private double height;
          public MainPage()
          {
               InitializeComponent();
               // The navigation bar is shown only when running on WinUI and hidden on every other
               // platform.
               NavigationPage.SetHasNavigationBar(this, DeviceInfo.Platform == DevicePlatform.WinUI);
               // Every handler below casts BindingContext back to MainPageViewModel and does
               // nothing when the cast fails.
               BindingContext = App.Services.GetRequiredService<MainPageViewModel>();
          }

          protected override void OnAppearing()
          {
               base.OnAppearing();
               MainPageViewModel viewModel = BindingContext as MainPageViewModel;
               if (viewModel != null)
               {
                    // Called without await, so OnAppearing carries on before the state check
                    // completes.
                    viewModel.CheckCurrentStateAsync();
               }

               // When enabled, the stored user name is spoken through the view model each time the
               // page appears.
               if (AppSettings.ReadUser)
               {
                    ReadNameUser();
               }

               if (AppSettings.CaptureLocation)
               {
                    // The returned Task is not awaited; the location is assigned to the view model
                    // whenever the lookup finishes.
                    RequestLocation();
               }
               // The subscriptions below are added on every appearance. OnDisappearing removes
               // only ReloadState, ChangeState and StatusAction, so the Profileinfo, updateMode
               // and SetCameraMode subscriptions stay registered after the page disappears; they
               // are removed before being added again, so each message runs its handler once.
               MessagingCenter.Subscribe<AddIncidenciaViewModel>(this, AppSettings.ReloadState, (sender) =>
               {
                    MainPageViewModel vm = BindingContext as MainPageViewModel;
                    if (vm != null)
                    {
                         vm.CheckCurrentStateAsync();
                    }
               });

               // The same "Profileinfo" key is sent by two sender types, so each sender type needs
               // its own subscription and its own removal.
               MessagingCenter.Unsubscribe<LoginOfficePageViewModel, string>(this, "Profileinfo");
               MessagingCenter.Unsubscribe<LoginPageViewModel, string>(this, "Profileinfo");
               MessagingCenter.Subscribe<LoginOfficePageViewModel, string>(this, "Profileinfo", UpdateProfile);
               MessagingCenter.Subscribe<LoginPageViewModel, string>(this, "Profileinfo", UpdateProfile);
               // The string payload names the shortcut action and is passed on to AutoStart.
               MessagingCenter.Subscribe<Application, string>(this, "StatusAction", AutoStart);
               MessagingCenter.Subscribe<Application>(this, AppSettings.ChangeState, (sender) => { CheckChangeStatusMsg(); });

               // Handles an action already stored in Preferences before this page was listening
               // for the ChangeState message.
               CheckChangeStatusMsg();

               MessagingCenter.Unsubscribe<ConfigPageViewModel>(this, "updateMode");
               MessagingCenter.Unsubscribe<ConfigPageViewModel, bool>(this, "SetCameraMode");
               MessagingCenter.Subscribe<ConfigPageViewModel>(this, "updateMode", (sender) =>
               {
               });
               // The boolean flag selects the front camera when true and is passed straight to the
               // view model.
               MessagingCenter.Subscribe<ConfigPageViewModel, bool>(this, "SetCameraMode", (sender, arg) =>
               {
                    SetCameraMode(sender, arg);
               });
          }

          private void SetCameraMode(ConfigPageViewModel sender, bool isFrontCamera)
          {
               var viewmodel = this.BindingContext as MainPageViewModel;
               if (viewmodel != null)
               {
                    viewmodel.SetCameraMode(isFrontCamera);
               }
          }

          /// <summary>
          /// Two overloads exist because each MessagingCenter callback is typed by its sender; both
          /// ignore a null or empty profile string.
          /// </summary>
          private void UpdateProfile(LoginOfficePageViewModel sender, string profileInfo)
          {
               if (!String.IsNullOrEmpty(profileInfo))
               {
                    var viewmodel = this.BindingContext as MainPageViewModel;
                    viewmodel?.UpdateProfile(profileInfo);
               }
          }
          private void UpdateProfile(LoginPageViewModel sender, string profileInfo)
          {
               if (!String.IsNullOrEmpty(profileInfo))
               {
                    var viewmodel = this.BindingContext as MainPageViewModel;
                    viewmodel?.UpdateProfile(profileInfo);
               }
          }
          private void AutoStart(Application sender, string shortcutAction)
          {

               // The ShortCut flag makes this one-shot: it is cleared before Autostart runs, so
               // later StatusAction messages do nothing until it is set again. Without a view
               // model the flag stays set.
               if (AppSettings.ShortCut)
               {
                    var viewmodel = BindingContext as MainPageViewModel;
                    if (viewmodel != null)
                    {
                         AppSettings.ShortCut = false;
                         viewmodel.Autostart(shortcutAction);
                    }
               }
          }

          private void CheckChangeStatusMsg()
          {
               // The pending action is stored under the same key as the message name. It is
               // removed before the switch, so a second call finds nothing; for example a stored
               // "pause" runs PauseCommand once and is then gone.
               var action = Preferences.Get(AppSettings.ChangeState, null);
               if (!String.IsNullOrEmpty(action))
               {
                    Preferences.Remove(AppSettings.ChangeState);

                    var viewmodel = BindingContext as MainPageViewModel;
                    if (viewmodel != null)
                    {
                         switch (action)
                         {
                              case "play":
                                   // Each command runs only if CanExecute returns true; a null
                                   // command is treated as not executable.
                                   if (viewmodel.StartCommand?.CanExecute(null) == true)
                                   {
                                        viewmodel.StartCommand?.Execute(null);
                                   }
                                   break;
                              case "stop":
                                   if (viewmodel.StopCommand?.CanExecute(null) == true)
                                   {
                                        viewmodel.StopCommand?.Execute(null);
                                   }
                                   break;
                              case "pause":
                              // Both "pause" and "resume" are routed to PauseCommand.
                              case "resume":
                                   if (viewmodel.PauseCommand?.CanExecute(null) == true)
                                   {
                                        viewmodel.PauseCommand?.Execute(null);
                                   }
                                   break;
                              default:
                                   break;
                         }

                         // Runs for any non-empty stored action, including unrecognised ones that
                         // matched no case.
                         viewmodel.DisplayPendingCommand?.Execute(null);
                    }
               }
          }

          private async Task RequestLocation()
          {
               // A null result, from either no fix or a caught exception, leaves the view model's
               // CurrentLocation unchanged.
               Microsoft.Maui.Devices.Sensors.Location currentLocation = await GetLocationAsync();
               if (currentLocation != null)
               {
                    var viewmodel = this.BindingContext as MainPageViewModel;
                    if (viewmodel != null)
                    {
                         viewmodel.CurrentLocation = currentLocation;
                    }
               }
          }

          private void ReadNameUser()
          {
               var viewmodel = this.BindingContext as MainPageViewModel;
               if (viewmodel != null)
               {
                    // The user name from AppSettings.Usuario is handed to the view model's speech
                    // method.
                    viewmodel.TextToSpeechElapsed(AppSettings.Usuario);
               }
          }

          protected override void OnDisappearing()
          {
               base.OnDisappearing();
               // Only these three subscriptions are removed here; the rest are handled by the
               // unsubscribe-then-subscribe pattern in OnAppearing.
               MessagingCenter.Unsubscribe<AddIncidenciaViewModel>(this, AppSettings.ReloadState);
               MessagingCenter.Unsubscribe<Application>(this, AppSettings.ChangeState);
               MessagingCenter.Unsubscribe<Application, string>(this, "StatusAction");
          }

          protected override void OnSizeAllocated(double width, double height)
          {
               base.OnSizeAllocated(width, height);

               // The size is compared with the stored one, so the view model is updated only when
               // the size really changes.
               if (this.width != width || this.height != height)
               {
                    this.width = width;
                    this.height = height;

                    MainPageViewModel viewmodel = this.BindingContext as MainPageViewModel;
                    if (viewmodel != null)
                    {
                         // Height equal to width counts as portrait; for example 400x800 gives
                         // true, 800x400 gives false, 500x500 gives true.
                         viewmodel.IsPortrait = height >= width;
                    }
               }
          }

          private async Task<Microsoft.Maui.Devices.Sensors.Location> GetLocationAsync()
          {
               try
               {
                    // The cached fix is reused when it is under five minutes old; a fix three
                    // minutes old is returned as is, while one six minutes old triggers a new
                    // request at medium accuracy.
                    var location = await Microsoft.Maui.Devices.Sensors.Geolocation.GetLastKnownLocationAsync();

                    if (location == null || DateTime.Now - location.Timestamp > TimeSpan.FromMinutes(5))
                    {
                         location = await Microsoft.Maui.Devices.Sensors.Geolocation.GetLocationAsync(new Microsoft.Maui.Devices.Sensors.GeolocationRequest(Microsoft.Maui.Devices.Sensors.GeolocationAccuracy.Medium));
                         // The mock-provider check is applied only to the freshly requested fix;
                         // such a fix yields null.
                         if (location != null && location.IsFromMockProvider) return null;
                    }
                    return location;
               }
               catch (FeatureNotSupportedException fnsEx)
               {
                    // Handle not supported on device exception
               }
               catch (FeatureNotEnabledException fneEx)
               {
                    // Handle not enabled on device exception
               }
               catch (PermissionException pEx)
               {
                    // Handle permission exception
               }
               catch (Exception ex)
               {
                    // Unable to get location
               }
               // Reached only after one of the caught exceptions, so callers receive null for
               // every lookup failure.
               return null;
          }
          private async void SiriButton_Clicked(object sender, EventArgs e)
          {
               // Builds the menu on each tap: "New shortcut" always, "View shortcut" only when
               // shortcuts already exist, and a confirmation toggle whose label is the opposite of
               // the current DisableConfirm value.
               var disableConfirm = AppSettings.DisableConfirm;
               List<string> options = new List<string>();

               options.Add(AppResources.NewShortcut);
               if (DependencyService.Get<ISiri>().GetShortcuts().Any())
               {
                    options.Add(AppResources.ViewShortcut);
               }
               var disableOrEnableConfirms = disableConfirm ? AppResources.EnableConfirm : AppResources.DisableConfirm;
               options.Add(disableOrEnableConfirms);

               // Choosing Cancel returns its own text, which matches none of the branches below,
               // so nothing happens.
               var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.SelectOption, AppResources.Cancel, null, options.ToArray());

               // Respuesta del usuario
               if (action == AppResources.NewShortcut)
               {
                    AddShortCut();
               }
               else if (action == AppResources.ViewShortcut)
               {
                    EditShortCut();
               }
               else if (action == disableOrEnableConfirms)
               {
                    // Flips the stored setting, so the next menu shows the opposite label.
                    AppSettings.DisableConfirm = !AppSettings.DisableConfirm;
               }
          }
          private async void AddShortCut()
          {
               List<string> options = new List<string>();

               options.Add(AppResources.Start);
               options.Add(AppResources.Pause);
               options.Add(AppResources.Continue);
               options.Add(AppResources.Stop);
               options.Add(AppResources.CurrentWorked);
               // Mostrar el ActionSheet
               var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.SelectOption + " Siri", AppResources.Cancel, null, options.ToArray());

               // Respuesta del usuario
               var indexShortcut = options.IndexOf(action);
               // Cancel or dismissal gives -1 from IndexOf and is skipped; shortcuts are added
               // only on iOS.
               if (Device.RuntimePlatform == "iOS" && indexShortcut >= 0)
               {
                    DependencyService.Get<ISiri>().AddToSiri(indexShortcut);
               }
          }
          private async void EditShortCut()
          {
               // Only lists the existing shortcuts for reading; the selection from the sheet is
               // discarded.
               List<string> options = DependencyService.Get<ISiri>().GetShortcuts();
               await Application.Current.MainPage.DisplayActionSheet(AppResources.Information, AppResources.Cancel, null, options.ToArray());
          }

          private async void OnLabelTapped(object sender, EventArgs e)
          {
               // Nothing happens when there are no pending records.
               var lista = await DBManager.Shared.GetRegistrosPendingAsync();
               if (lista.Any())
               {
                    var userResponse = await Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.EventsPending, AppResources.Sync, AppResources.Cancel);
                    // Authentication renewal with "conectar" is attempted whatever the user
                    // answered, and any failure is swallowed so the sync decision still follows.
                    var action = "conectar";
                    try
                    {
                        await Conexion.Conexion.RenewAuth<string>(action);
                    }
                    catch (Exception ex)
                    {
                        
                    }
                    // Records are sent only when the user picked Sync; the pending indicator is
                    // refreshed from AppSettings.AnyRegisterPending in both cases.
                    if (userResponse) await SyncJob.syncPostWS(lista);
                    ((MainPageViewModel)BindingContext).RegisterPending = AppSettings.AnyRegisterPending;
               }
          }
     }
}
