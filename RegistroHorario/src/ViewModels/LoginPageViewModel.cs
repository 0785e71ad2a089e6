/*
 * Activates the device from the login screen, either by scanning a QR code or by typing a company
 * name and serial, or a user and password in office mode. Both paths build an AuthAction and pick
 * one of three server actions: "activar", "subscribeAdmin" or "loginOffice". On success they clear
 * local tables, save the profile and the request in settings and secure storage, schedule jobs and
 * replace the main page. The Pin comes from device info, on Android only after the phone
 * permission is granted. While online, terms must be accepted before any login, and canLogin gates
 * LoginCommand until an early return or error path re-enables it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using RegistroHorario.Data;
using RegistroHorario.Helpers;
using RegistroHorario.Jobs;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using RegistroHorario.Resx;
using RegistroHorario.Conexion;
using RegistroHorario.Views;
using RegistroHorario.Views.Dialogs;
using Shiny.Jobs;
using static Camera.MAUI.ZXingHelper.BarcodeEventArgs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Page = Microsoft.Maui.Controls.Page;
using IDeviceInfo = RegistroHorario.Helpers.IDeviceInfo;
using System.Collections.Generic;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui;

namespace RegistroHorario.ViewModels
{
    /// <summary>
    /// Serves both the serial form and the QR scanner flow. The two LoginAsync overloads repeat the
    /// same three action branches, but read their inputs from different places.
    /// </summary>
    public class LoginPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Job manager resolved from App.Services in the constructor and handed to App.ScheduleJobs
        /// after every successful activation.
        /// </summary>
        IJobManager manager;
        #region Services
        /// <summary>
        /// Injected device info that GetAndroidId reads the Pin from once the phone permission is
        /// granted. Other platforms read the Pin from the container's IDeviceInfo instead.
        /// </summary>
        private readonly IDeviceInfo _deviceInfo;
        /// <summary>
        /// Raises a change on every set, even when the value is the same. It is set true when the
        /// form login starts, and false by each early return and by both error dialogs.
        /// </summary>
        public bool IsBusy { get => isBusy; set { isBusy = value; OnPropertyChanged("IsBusy"); } }

        #region Properties
        private ScannerPage scanPage = new ScannerPage();
        private bool isBusy;
        private string empresa;
        public string Empresa { get => empresa; set { empresa = value; OnPropertyChanged("Empresa"); } }

        private string serial;
        private string pin;
        private string password;
        private bool isModeOffice;
        private bool _showSerial;
        private bool _showName;
        private bool isButtonVisible;
        private bool isModeOfficeVisible;
        /// <summary>
        /// Starts as the serial hint. ModeOfficeCommand and ToggleModeOffice swap it for a user
        /// hint while office mode is on.
        /// </summary>
        private string serialPlaceholder = "Serial key";
        public string SerialPlaceholder
        {
            get { return serialPlaceholder; }
            set
            {
                serialPlaceholder = value;
                OnPropertyChanged("SerialPlaceholder");
            }
        }
        /// <summary>
        /// ModeOfficeCommand sets this true on iOS and Android and false on any other platform.
        /// </summary>
        private bool isMobile = true;
        /// <summary>
        /// CanExecute predicate of LoginCommand. Change it only through CanLoginChange so the
        /// command re-queries it.
        /// </summary>
        private bool canLogin = true;
        /// <summary>
        /// Starts true, so QR activation is the default view. OnActivationTypeChanged decides which
        /// way to switch by reading this flag.
        /// </summary>
        private bool isQRVisible = true;
        private bool _isFrameVisible;
        private string _activationPlaceholder;
        private bool _isModeOfficeEnabled;

        public bool IsMobile
        {
            get { return isMobile; }
            set
            {
                isMobile = value;
                OnPropertyChanged("IsMobile");
            }
        }

        /// <summary>
        /// In form login, a value starting with "**" selects subscribeAdmin and the rest is the
        /// company id. In office mode it holds the user name.
        /// </summary>
        public string Serial { get => serial; set { serial = value; OnPropertyChanged("Serial"); } }
        public string Pin { get => pin; set { pin = value; OnPropertyChanged("Pin"); } }
        public string Password { get => password; set { password = value; OnPropertyChanged("Password"); } }
        public bool IsModeOffice { get => isModeOffice; set { isModeOffice = value; OnPropertyChanged("IsModeOffice"); } }
        public bool ShowSerial { get => _showSerial; set { _showSerial = value; OnPropertyChanged(nameof(ShowSerial)); } }
        public bool ShowName { get => _showName; set { _showName = value; OnPropertyChanged(nameof(ShowName)); } }
        public bool IsButtonVisible { get => isButtonVisible; set { isButtonVisible = value; OnPropertyChanged("IsButtonVisible"); } }
        public bool IsQRVisible { get => isQRVisible; set { isQRVisible = value; OnPropertyChanged("IsQRVisible"); } }
        public bool IsModeOfficeVisible { get => isModeOfficeVisible; set { isModeOfficeVisible = value; OnPropertyChanged("IsModeOfficeVisible"); } }
        public bool IsFrameVisible { get => _isFrameVisible; set { _isFrameVisible = value; OnPropertyChanged(nameof(IsFrameVisible)); } }
        /// <summary>
        /// Raises a change only when the text actually differs. The text names the other activation
        /// option, the one the user can switch to.
        /// </summary>
        public string ActivationPlaceholder
        {
            get => _activationPlaceholder;
            set
            {
                if (_activationPlaceholder != value)
                {
                    _activationPlaceholder = value;
                    OnPropertyChanged(nameof(ActivationPlaceholder));
                }
            }
        }
        /// <summary>
        /// Raises a change only when the value differs, so setting the same value does nothing.
        /// </summary>
        public bool IsModeOfficeEnabled
        {
            get => _isModeOfficeEnabled;
            set
            {
                if (_isModeOfficeEnabled != value)
                {
                    _isModeOfficeEnabled = value;
                    OnPropertyChanged(nameof(IsModeOfficeEnabled));
                }
            }
        }
        #endregion
        /// <summary>
        /// Runs the parameterless form LoginAsync. CanExecute reads canLogin.
        /// </summary>
        public ICommand LoginCommand { get; private set; }
        public ICommand QrscannerCommand { get; set; }
        public ICommand ModeOfficeCommand { get; set; }
        public ICommand NavigateToSerialCommand { get; set; }
        public ICommand ActivationTypeChangedCommand { get; private set; }
        public ICommand ToggleModeOfficeCommand { get; private set; }
        /// <summary>
        /// Set by AskTermsAndCheckQR just before the scanner opens, so the first scan after
        /// accepting terms reaches the confirmation even when no id is found. CheckQR resets it, so
        /// later scans need an id greater than zero.
        /// </summary>
        public bool controlscann = false;
        #endregion
        private string _modeOfficeText;
        /// <summary>
        /// ToggleModeOffice decides on this private flag rather than on IsModeOffice. Both must be
        /// kept in step, which is why OnActivationTypeChanged resets both.
        /// </summary>
        private bool isModeIndividual = true;
        public string ModeOfficeText
        {
            get => _modeOfficeText;
            set
            {
                if (_modeOfficeText != value)
                {
                    _modeOfficeText = value;
                    OnPropertyChanged(nameof(ModeOfficeText));
                }
            }
        }
        INavigationService _navigation;
        /// <summary>
        /// Wires the commands, sets the initial labels and, outside design mode, starts looking up
        /// the device Pin.
        /// </summary>
        public LoginPageViewModel(INavigationService navigation, IDeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
            _navigation = App.Services.GetRequiredService<INavigationService>();
            manager = App.Services.GetRequiredService<IJobManager>();
            ActivationTypeChangedCommand = new Command<string>(OnActivationTypeChanged);
            ToggleModeOfficeCommand = new Command(ToggleModeOffice);
            // LoginAsync runs on the thread pool so network and database work stays off the UI
            // thread. That is why its UI updates are all posted through MainThread.
            LoginCommand = new Command(async () => { 
                await Task.Run(() => LoginAsync()); 
            }, () => canLogin);
            ActivationPlaceholder = "Activar mediante Serial";
            ModeOfficeText = "Modo oficina";
            // Skips the device and permission calls when a designer constructs the view model.
            if (!DesignMode.IsDesignModeEnabled)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Not awaited, so the Pin arrives later, after the permission prompt. Until
                    // then Pin can be empty, and both login overloads return early on an empty
                    // Pin.
                    GetAndroidId();
                }
                else
                {
                    Pin = App.Services.GetRequiredService<IDeviceInfo>().Pin;
                }
            }

            QrscannerCommand = new Command(async () => { await AskTermsAndCheckQR(); });
            // Flips IsModeOffice directly and leaves isModeIndividual and ModeOfficeText
            // untouched, unlike ToggleModeOffice.
            ModeOfficeCommand = new Command(async () =>
            {
                IsModeOffice = !IsModeOffice;
                SerialPlaceholder = (IsModeOffice) ? AppResources.User : "Serial key";
                IsMobile = (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android) ? true : false;
            });
        }

        /// <summary>
        /// Replaces the main page with a NavigationPage holding a fresh scanner. The handler is
        /// attached before the page is shown. For the first readable barcode it extracts an id,
        /// leaves the scanner, returns to a LoginPage, asks for confirmation and then calls the
        /// id-based LoginAsync.
        /// </summary>
        private async Task CheckQR()
        {
            ScannerPage scanPage = new ScannerPage();
            scanPage.BarcodeScanned += async (s, qrResult) =>
            {
                // Only the first barcode of a result is used. A null result or empty text ignores
                // the event, and the scanner stays open.
                BarcodeResult firstbarcode = qrResult.Result.FirstOrDefault();
                if (firstbarcode == null)
                    return;
                if (string.IsNullOrEmpty(firstbarcode.Text))
                    return;
                #region Activation
                // Office mode for a scan depends only on "&emp=" appearing in the text, not on the
                // office toggle.
                bool isOfficeQr = firstbarcode.Text.Contains("&emp=");
                int id = GetIdFromqr(firstbarcode.Text, isOfficeQr);
                // Page navigation and dialogs must run on the main thread, so the rest of the
                // handling is posted there.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    //Exit from scanner page
                    if (Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();

                    // Pushes a LoginPage bound to this view model onto the NavigationPage that
                    // hosts the scanner.
                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(new LoginPage(this));
                    // For example, text ending "?app=wta&id=5" gives id 5 and reaches the
                    // confirmation. An id of 0 gets through only while controlscann is set.
                    if (controlscann || id > 0)
                    {
                        controlscann = false;
                        if (await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.Activebyqr, AppResources.Confirm, AppResources.Cancel))
                        {
                            if (isOfficeQr)
                            {
                                // An office QR also needs the admin password. Cancelling or
                                // leaving it empty stops without a login.
                                string pwd = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayPromptAsync(AppResources.OfficeMode, AppResources.Admin, AppResources.Acept, AppResources.Cancel, AppResources.Password);
                                if (!string.IsNullOrEmpty(pwd))
                                    await LoginAsync(id.ToString(), isOfficeQr, pwd);
                            }
                            else
                                await LoginAsync(id.ToString(), isOfficeQr);
                        }
                    }
                    else
                    {
                        // For an unrecognised code, shows an alert and then replaces the whole
                        // main page with a new LoginPage, dropping the scanner's navigation stack.
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.Unkwnownqr, "OK");
                        Microsoft.Maui.Controls.Application.Current.MainPage = new LoginPage(this);
                    }
                });
                #endregion
            };
            Microsoft.Maui.Controls.Application.Current.MainPage = new NavigationPage(scanPage);
        }
        /// <summary>
        /// Activation from a scanned id. Empresa and Codigo are sent empty and the server gets the
        /// id and Pin instead. An office QR always uses loginOffice, whatever the Serial field
        /// holds.
        /// </summary>
        private async Task LoginAsync(string id, bool isOfficeQr = false, string pwd = "")
        {
            // Without a Pin, only re-enables login and clears busy. No message is shown.
            if (string.IsNullOrWhiteSpace(Pin)) {
                Device.BeginInvokeOnMainThread(() =>
                {
                   
                    CanLoginChange(true);
                    IsBusy = false;
                });
                return;
            }
            else if (!Preferences.Get("terms", false) && Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // AskTermsAndCheckQR reopens the scanner after acceptance, so the scan has to be
                // repeated.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = false;
                    AskTermsAndCheckQR();
                   
                });
                return;
            }
            try
            {
                #region Server
                #region Activation

                // Example: Serial "**12" selects subscribeAdmin and yields company id "12". Any
                // other value, or null, selects activar.
                string action = (!string.IsNullOrEmpty(Serial) && Serial.Length>1 && Serial[0] == '*' && Serial[1] == '*') ? "subscribeAdmin" : "activar";

                if (isOfficeQr)
                    action = "loginOffice";

                // Only the subscribeAdmin branch reads idempresa. int.Parse throws on non-digits,
                // and the catch below reports that as an activation error.
                string idempresa = "";
                if (!string.IsNullOrEmpty(this.Serial))
                {
                    if (this.Serial?.Length > 2)
                    {
                        idempresa = this.Serial.Substring(2);
                    }
                }
                // Version and Sistema describe the app build and the device, for example "Android
                // - <model>".
                AuthAction _Auth = new AuthAction
                {
                    Action = action,
                    Empresa = "",
                    Codigo = "",
                    Pin = Pin,
                    Version = AppInfo.VersionString,
                    Sistema = DeviceInfo.Platform + " - " + DeviceInfo.Model,
                    Id = id,
                    Pwd = pwd,
                };

                if (action == "activar")
                {
                    // A null profile, or one with IsValid false, shows the activation error and
                    // changes nothing locally.
                    Profile profile = await Conexion.Conexion.AuthAsync(_Auth);

                    if (profile != null && profile.IsValid)
                    {
                        //Common profile for drivers
                        await DBManager.Shared.DeleteAllAsync<Registro>();

                        //Get last registro sent
                        bool IsAdmin = profile.IsAdmin;
                        // The server's last registro replaces every local one. It is stored with
                        // IsSynced true because it already exists on the server.
                        var registro = new Registro
                        {
                            Fecha = profile.CurrentRegistro.DFecha,
                            UserId = profile.CurrentRegistro.UserId,
                            RTipo = (RegistroTipo)profile.CurrentRegistro.ITipo,
                            Serial = Serial,
                            IsSynced = true
                        };
                        await DBManager.Shared.InsertAsync(registro);

                        var currentState = new CurrentState();
                        currentState.Begin = profile.CurrentRegistro.DFecha;
                        var registroTypes = (RegistroTipo)profile.CurrentRegistro.ITipo;
                        // Inicio and FinPausa map to Working, InicioPausa to Paused, Fin to
                        // Stopped, and any other type keeps CurrentState's default. Example: a
                        // last InicioPausa at 10:00 stores Paused with Begin at 10:00.
                        switch (registroTypes)
                        {
                            case RegistroTipo.Inicio:
                                currentState.State = State.Working;
                                break;
                            case RegistroTipo.InicioPausa:
                                currentState.State = State.Paused;
                                break;
                            case RegistroTipo.FinPausa:
                                currentState.State = State.Working;
                                break;
                            case RegistroTipo.Fin:
                                currentState.State = State.Stopped;
                                break;
                        }
                        // Saved as JSON under "CurrentState" in the "AppState" preferences share.
                        // The office branches clear that share.
                        Preferences.Set("CurrentState", JsonConvert.SerializeObject(currentState), "AppState");


                        // Only admin profiles receive notifications.
                        AppSettings.ReceiveNotification = IsAdmin;
                        AppSettings.SaveProfile(profile);
                        AppSettings.Pin = Pin;

                        // The whole request, Pin and Id included, is kept as JSON in secure
                        // storage under "authInfo".
                        await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(_Auth));

                        // NotificationConfig is replaced only when all four keys are present:
                        // startH, endH, totalH and weekdays. If any is missing, the previously
                        // saved config stays.
                        if (profile.Parameters != null && profile.Parameters.Length > 0)
                        {
                            if (profile.Parameters.Any(p => p.Clave == "startH"))
                            {
                                if (profile.Parameters.Any(p => p.Clave == "endH"))
                                {
                                    if (profile.Parameters.Any(p => p.Clave == "totalH"))
                                    {

                                        if (profile.Parameters.Any(p => p.Clave == "weekdays"))
                                        {
                                            AppSettings.NotificationConfig = new NotificationConfig(profile.Parameters);
                                        }
                                    }
                                }
                            }
                        }

                        // Runs the notification job once at once, with a token that is never
                        // cancelled, before the recurring jobs are scheduled.
                        ScheduleNotificationsJob scheduleNotificationsJob = new ScheduleNotificationsJob();
                        await scheduleNotificationsJob.Run(null, new CancellationTokenSource().Token);
                        // On Android, asks for the notification permission on the main thread. The
                        // login flow does not wait for the answer.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            if (Device.RuntimePlatform == Device.Android)
                                await App.Services.GetRequiredService<IPostNotificationPermissionService>().CheckAndRequestPermissions();
                        });
                        (Microsoft.Maui.Controls.Application.Current as App).ScheduleJobs(manager);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Microsoft.Maui.Controls.Application.Current.MainPage = new HistoryTabbedPage();
                        });
                        
                    }
                    else
                        ShowActivationError();
                    profile = null;
                }
                else if (action == "subscribeAdmin")
                {
                    // Success means the response text, compared case-insensitively, does not
                    // contain "error". A null response compares as null, not false, so it also
                    // counts as a failure.
                    string apiresult = await Conexion.Conexion.PostToWS<AuthAction>(_Auth);
                    if (apiresult?.ToLower()?.Contains("error") == false)
                    {
                        AppSettings.ReceiveNotification = true;
                        AppSettings.Pin = Pin;
                        // Stores the upper-cased company name and the company id parsed from the
                        // characters after "**".
                        AppSettings.Empresa = Empresa.ToUpper();
                        AppSettings.EmpresaId = int.Parse(idempresa);
                        // The admin flag is read from the saved settings, not from a profile.
                        // Admins land on HistoryTabbedPage and everyone else on NotificationsPage.
                        bool IsAdmin = AppSettings.IsAdmin;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Page page = new NotificationsPage();
                            if (IsAdmin)
                            {
                                page = new HistoryTabbedPage();
                            }
                            Microsoft.Maui.Controls.Application.Current.MainPage = page;
                        });
                    }
                    else
                        ShowActivationError();
                    
                    
                }
                else if (action == "loginOffice")
                {
                    _Auth.Codigo = "";
                    _Auth.IdUsuario = 27;

                    // For office QR codes the scanned number is the company id. A non-positive
                    // value is sent as 0.
                    _Auth.IdEmpresa = int.Parse(id) > 0 ? int.Parse(id) : 0;
                    

                    Profile profile = await Conexion.Conexion.AuthAsync(_Auth);
                    // Success requires a profile with at least one user. Anything else shows the
                    // activation error.
                    if (profile != null && profile.Users != null && profile.Users.Any())
                    {
                        if (string.IsNullOrEmpty(_Auth.Empresa))
                        {
                            _Auth.Empresa = profile.Empresa;
                        }

                        // Both tables are emptied before the server's users are inserted, so the
                        // device holds only this company's users.
                        await DBManager.Shared.DeleteAllAsync<Registro>();
                        await DBManager.Shared.DeleteAllAsync<User>();
                        if (profile.Users is not null && profile.Users.Any())
                        {
                            await DBManager.Shared.InsertAllAsync(profile.Users);
                        }
                        AppSettings.SaveProfile(profile);
                        AppSettings.Pin = Pin;

                        // The QR path takes the company name from the profile, falling back to an
                        // empty string.
                        AppSettings.Empresa = (string.IsNullOrEmpty(profile.Empresa)) ? "" : profile.Empresa;
                        AppSettings.IsModeOffice = true;
                        // Clears the individual-mode state saved by a previous activar login,
                        // along with the pending state-change key.
                        Preferences.Clear("AppState");
                        Preferences.Remove(AppSettings.ChangeState);
                        await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(_Auth));
                        (Microsoft.Maui.Controls.Application.Current as App).ScheduleJobs(manager);
                        AppSettings.IsModeOffice = true;
                        // The office login page gets the profile, including its user list.
                        Device.BeginInvokeOnMainThread(() => { Microsoft.Maui.Controls.Application.Current.MainPage = new LoginOfficePage(profile); });
                    }
                    else
                        ShowActivationError();
                    profile = null;
                }
                else
                {
                    ShowActivationError();
                }
                idempresa = null;
                _Auth = null;
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure sends the user back to a fresh LoginPage before the alert is shown.
                Microsoft.Maui.Controls.Application.Current.MainPage = new LoginPage(this);
                // Connection problems are recognised only by these message texts. Every other
                // exception counts as an activation error.
                if (ex.Message.Contains("Unable to resolve host") || ex.Message.Contains("The Internet connection appears to be offline"))
                    ShowConnectionError();
                else
                    ShowActivationError();
            }
        }

        /// <summary>
        /// Form login. It disables the command, marks busy and sends "validateForm" through
        /// MessagingCenter. It then validates the fields, checks the terms and runs the selected
        /// server action.
        /// </summary>
        private async Task LoginAsync()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CanLoginChange(false);
                IsBusy = true;
                MessagingCenter.Send(this, "validateForm");
            });
            // Required fields are Pin, Empresa and Serial, plus Password in office mode. If any is
            // blank, login is re-enabled silently.
            if (string.IsNullOrWhiteSpace(Pin) ||
                string.IsNullOrWhiteSpace(Empresa) ||
                string.IsNullOrWhiteSpace(Serial) ||
                (IsModeOffice && string.IsNullOrWhiteSpace(Password)))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CanLoginChange(true);
                    IsBusy = false;
                });
                return;
            }
            else if (!Preferences.Get("terms", false) && Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The terms dialog appears only while online. When offline the login goes ahead,
                // and a network failure then shows the connection error.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CanLoginChange(true);
                    IsBusy = false;
                    AskTerms();
                });
                return;
            }
            try
            {
                #region Server
                #region Activation

                string action = "activar";

                string idempresa = "";
                // Example: "**7" selects subscribeAdmin with company id "7". A bare "**" leaves
                // idempresa empty, so int.Parse throws later and an activation error is shown.
                if (Serial.Length > 1 && Serial[0] == '*' && Serial[1] == '*')
                {
                    action = "subscribeAdmin";
                    if (this.Serial?.Length>2)
                    {
                        idempresa = this.Serial.Substring(2);
                    }
                }
                else if (IsModeOffice && !string.IsNullOrEmpty(this.Password))
                    action = "loginOffice";

                // Company name and serial are sent trimmed.
                AuthAction _Auth = new AuthAction
                {
                    Action = action,
                    Empresa = this.Empresa.Trim(),
                    Codigo = this.Serial.Trim(),
                    Pin = Pin,
                    Version = AppInfo.VersionString,
                    Sistema = DeviceInfo.Platform + " - " + DeviceInfo.Model
                };

                if (action == "activar")
                {
                    Profile profile = await Conexion.Conexion.AuthAsync(_Auth);

                    if (profile != null && profile.IsValid)
                    {
                        //Common profile for drivers
                        await DBManager.Shared.DeleteAllAsync<Registro>();

                        //Get last registro sent
                        bool IsAdmin = profile.IsAdmin;
                        var registro = new Registro
                        {
                            Fecha = profile.CurrentRegistro.DFecha,
                            UserId = profile.CurrentRegistro.UserId,
                            RTipo = (RegistroTipo)profile.CurrentRegistro.ITipo,
                            Serial = Serial,
                            IsSynced = true
                        };
                        await DBManager.Shared.InsertAsync(registro);

                        var currentState = new CurrentState();
                        currentState.Begin = profile.CurrentRegistro.DFecha;
                        var registroTypes = (RegistroTipo)profile.CurrentRegistro.ITipo;
                        switch (registroTypes)
                        {
                            case RegistroTipo.Inicio:
                                currentState.State = State.Working;
                                break;
                            case RegistroTipo.InicioPausa:
                                currentState.State = State.Paused;
                                break;
                            case RegistroTipo.FinPausa:
                                currentState.State = State.Working;
                                break;
                            case RegistroTipo.Fin:
                                currentState.State = State.Stopped;
                                break;
                        }
                        Preferences.Set("CurrentState", JsonConvert.SerializeObject(currentState), "AppState");


                        AppSettings.ReceiveNotification = IsAdmin;
                        AppSettings.SaveProfile(profile);
                        AppSettings.Pin = Pin;

                        await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(_Auth));

                        if (profile.Parameters != null && profile.Parameters.Length > 0)
                        {
                            if (profile.Parameters.Any(p => p.Clave == "startH"))
                            {
                                if (profile.Parameters.Any(p => p.Clave == "endH"))
                                {
                                    if (profile.Parameters.Any(p => p.Clave == "totalH"))
                                    {

                                        if (profile.Parameters.Any(p => p.Clave == "weekdays"))
                                        {
                                            AppSettings.NotificationConfig = new NotificationConfig(profile.Parameters);
                                        }
                                    }
                                }
                            }
                        }


                        ScheduleNotificationsJob scheduleNotificationsJob = new ScheduleNotificationsJob();
                        await scheduleNotificationsJob.Run(null, new CancellationTokenSource().Token);
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            if (Device.RuntimePlatform == Device.Android)
                                await App.Services.GetRequiredService<IPostNotificationPermissionService>().CheckAndRequestPermissions();
                        });
                        (Microsoft.Maui.Controls.Application.Current as App).ScheduleJobs(manager);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Microsoft.Maui.Controls.Application.Current.MainPage = new HistoryTabbedPage();
                        });

                    }
                    else
                        ShowActivationError();
                    profile = null;
                }
                else if (action == "subscribeAdmin")
                {
                    string apiresult = await Conexion.Conexion.PostToWS<AuthAction>(_Auth);
                    if (apiresult?.ToLower()?.Contains("error") == false)
                    {
                        AppSettings.ReceiveNotification = true;
                        AppSettings.Pin = Pin;
                        AppSettings.Empresa = Empresa.ToUpper();
                        AppSettings.EmpresaId = int.Parse(idempresa);
                        bool IsAdmin = AppSettings.IsAdmin;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Page page = new NotificationsPage();
                            if (IsAdmin)
                            {
                                page = new HistoryTabbedPage();
                            }
                            Microsoft.Maui.Controls.Application.Current.MainPage = page;
                        });
                    }
                    else
                        ShowActivationError();


                }
                else if (action == "loginOffice")
                {
                    // In office mode the Serial field carries the user name. Codigo is cleared and
                    // the trimmed password is sent as Pwd.
                    _Auth.Codigo = "";
                    _Auth.Pwd = Password.Trim();
                    _Auth.Usuario = Serial.Trim();
                    Profile profile = await Conexion.Conexion.AuthAsync(_Auth);
                    if (profile != null && profile.Users != null && profile.Users.Any())
                    {
                        if (string.IsNullOrEmpty(_Auth.Empresa))
                        {
                            _Auth.Empresa = profile.Empresa;
                        }

                        // IdEmpresa is filled from the profile when it is still 0, so the saved
                        // authInfo carries the company id.
                        if (_Auth.IdEmpresa == 0)
                        {
                            _Auth.IdEmpresa = profile.EmpresaId;
                        }

                        await DBManager.Shared.DeleteAllAsync<Registro>();
                        await DBManager.Shared.DeleteAllAsync<User>();
                        if (profile.Users is not null && profile.Users.Any())
                        {
                            await DBManager.Shared.InsertAllAsync(profile.Users);
                        }
                        AppSettings.SaveProfile(profile);
                        AppSettings.Pin = Pin;
                        // Unlike the QR path, the company name saved here is the one typed in the
                        // form, upper-cased.
                        AppSettings.Empresa = Empresa.ToUpper();
                        AppSettings.IsModeOffice = true;
                        Preferences.Clear("AppState");
                        Preferences.Remove(AppSettings.ChangeState);
                        await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(_Auth));
                        (Microsoft.Maui.Controls.Application.Current as App).ScheduleJobs(manager);
                        AppSettings.IsModeOffice = true;
                        MainThread.BeginInvokeOnMainThread(() => { Microsoft.Maui.Controls.Application.Current.MainPage = new LoginOfficePage(profile); });
                    }
                    else
                        ShowActivationError();
                    profile = null;
                }
                else
                {
                    ShowActivationError();
                }
                idempresa = null;
                _Auth = null;
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Three message fragments count as connection errors, one more than the QR
                // overload checks.
                if (ex.Message.Contains("Unable to resolve host") ||
                    ex.Message.Contains("The Internet connection appears to be offline") ||
                    ex.Message.Contains("An error occurred while sending the request"))
                    ShowConnectionError();
                else
                    ShowActivationError();
            }
        }

        /// <summary>
        /// Waits up to five times 150 ms, 750 ms in all, for a current activity, since permission
        /// prompts need one. Returns silently if none appears.
        /// </summary>
        private async Task GetAndroidId()
        {
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity != null)
                        break;
                    await Task.Delay(150);
                }
                if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity == null) return;

                // Requests the phone permission only when it is not already granted.
                var status = await Permissions.CheckStatusAsync<Permissions.Phone>();
                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<Permissions.Phone>();

                if (status == PermissionStatus.Granted)
                {
                    if (_deviceInfo != null)
                    {
                        // The Pin stays unset when no device info was injected.
                        Pin = _deviceInfo.Pin;
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    // A denial shows an alert. An Unknown status shows nothing, and the Pin stays
                    // empty in both cases.
                    await Application.Current.MainPage.DisplayAlert(AppResources.AccessDenied, AppResources.NotContinueTryAgain, "OK");
                }
            }
            catch (PermissionException pEx) { }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Splits the text at '?' and then at '&amp;'. The first parameter must be exactly
        /// "app=wta". The second, with "id=" removed, is the id, and for office codes the third,
        /// with "emp=" removed, replaces it. Example: "?app=wta&amp;id=5" gives 5, and an office
        /// "?app=wta&amp;id=5&amp;emp=3" gives 3.
        /// </summary>
        private int GetIdFromqr(string infoqr, bool isOfficeQr)
        {
            try
            {
                int id = 0;
                if (!string.IsNullOrEmpty(infoqr))
                {
                    //Format: https://go.example/?app=wta&emp=998&id=1
                    var pathQuery = infoqr.Split('?');
                    var queryParams = (pathQuery != null && pathQuery.Length > 0 && !string.IsNullOrEmpty(pathQuery[0]) && !string.IsNullOrEmpty(pathQuery[1]) && pathQuery[1].Split('&') != null) ? pathQuery[1].Split('&') : null;
                    string idRaw = (queryParams != null && queryParams.Length > 0 && !string.IsNullOrEmpty(queryParams[0]) && queryParams[0] == "app=wta" &&  !string.IsNullOrEmpty(queryParams[1])) ? queryParams[1].Replace("id=", "") : null;
                    if (isOfficeQr && !string.IsNullOrEmpty(idRaw ))
                    {
                        // Office codes return the company number instead of the user id.
                        idRaw = (!string.IsNullOrEmpty(queryParams[0]) && queryParams.Length > 1 && !string.IsNullOrEmpty( queryParams[2])) ? queryParams[2].Replace("emp=", "") : null;
                    }
                    // Zero or negative values fall through and return 0.
                    if (!string.IsNullOrEmpty(idRaw) && int.Parse(idRaw)>0)
                    {
                        id = int.Parse(idRaw);
                        return id;
                    }
                }
                return id;
            }
            catch (Exception ex)
            {
                // Too few parts or non-numeric text throw inside the parsing, and every exception
                // returns 0.
                return 0;
            }
        }

        /// <summary>
        /// Shows the terms popup and waits for the answer. Accepting stores "terms" and retries the
        /// form login. Declining leaves terms unset, so the popup shows again on the next online
        /// attempt.
        /// </summary>
        private async Task AskTerms()
        {
            TermsDialog dialog = new TermsDialog();
            await Mopups.Services.MopupService.Instance.PushAsync(dialog);
            if (await dialog.GetDataConfirmationAsync(_navigation))
            {
                Preferences.Set("terms", true);
                await LoginAsync();
            }
        }

        /// <summary>
        /// Accepting asks for the camera permission, stores "terms", sets controlscann and opens
        /// the scanner. Declining opens nothing.
        /// </summary>
        private async Task AskTermsAndCheckQR()
        {
            TermsDialog dialog = new TermsDialog();
            await Mopups.Services.MopupService.Instance.PushAsync(dialog);
            if (await dialog.GetDataConfirmationAsync(_navigation))
            {
                // The permission result is not checked, so the scanner opens even if it is denied.
                await Permissions.RequestAsync<Permissions.Camera>();
                Preferences.Set("terms", true);
                controlscann = true;
                await CheckQR();
            }
        }

        /// <summary>
        /// Re-enables login, clears busy and shows the credentials alert. The alert is not awaited.
        /// </summary>
        private void ShowActivationError()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CanLoginChange(true);
                IsBusy = false;
                Application.Current.MainPage.DisplayAlert(AppResources.ErrorActivate, AppResources.CheckCredentials, "OK");
            });
        }

        /// <summary>
        /// Same reset as ShowActivationError, but with the connection alert.
        /// </summary>
        private void ShowConnectionError()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CanLoginChange(true);
                IsBusy = false;
                Application.Current.MainPage.DisplayAlert(AppResources.ConnectionError, AppResources.CheckConnection, "OK");
            });                
        }

        // Metodo para manejar la selección del tipo de activación
        private void OnActivationTypeChanged(object selectedOption)
        { 
            // Uses IsQRVisible to decide the direction. From QR mode it shows the serial form, its
            // office switch and the frame. Otherwise it returns to QR mode.
            if (IsQRVisible)
            {
                IsModeOfficeVisible = true;
                IsButtonVisible = true;
                ShowName = true;
                ShowSerial = true;              
                IsQRVisible = false;
                
                SerialPlaceholder = "Serial key";
                ActivationPlaceholder = "Activar mediante QR";
                IsFrameVisible = true;
            }
            else
            {
                IsModeOfficeVisible = false;
                IsButtonVisible = false;
                ShowName = false;
                ShowSerial = false;
                IsQRVisible = true;
                
                // Leaving the serial form turns office mode off, so a later login from the form
                // starts in individual mode. Turning the switch off runs ToggleModeOffice back to
                // individual; the flag and text are set too for a switch that was already off.
                IsModeOfficeEnabled = false;
                isModeIndividual = true;
                ModeOfficeText = "Modo oficina";
                IsModeOffice = false;

                ActivationPlaceholder = "Activar mediante Serial";
                IsModeOfficeVisible = false;
                IsFrameVisible = false;
            }
        }

        /// <summary>
        /// Flips between individual and office mode, driven by isModeIndividual. It updates the
        /// button text, IsModeOffice and the serial hint together.
        /// </summary>
        private void ToggleModeOffice()
        {
            if (isModeIndividual)
            {
                //Switch to office mode
                ModeOfficeText = "Modo individual";
                isModeIndividual = false;
                IsModeOffice = true;
                SerialPlaceholder = "Usuario";
            }
            else
            {
                //Switch to individual mode
                ModeOfficeText = "Modo oficina";
                isModeIndividual = true;
                IsModeOffice = false;
                SerialPlaceholder = "Serial key";
            }
        }

        /// <summary>
        /// ChangeCanExecute makes bound controls re-read canLogin. Callers in this class invoke it
        /// from main-thread posts.
        /// </summary>
        private void CanLoginChange(bool value)
        {
            canLogin = value;
            ((Command)LoginCommand).ChangeCanExecute();
        }


        /// <summary>
        /// A user matches when the digits of IdDevice after the third equal the first three serial
        /// characters, and IdUsuario equals the rest. Example: serial "1234" matches IdDevice
        /// 999123 with IdUsuario 4. The first match wins, and with none the result is null.
        /// </summary>
        private User GetUserBySerial(List<User> users, string serial)
        {
            return users.Where(p => (p != null && p.IdDevice > 0 && serial.Length > 2 && p.IdDevice.ToString().Substring(3) == serial.Substring(0, 3) && p.IdUsuario.ToString() == serial.Substring(3))).FirstOrDefault();
        }

    }

   
}
