/*
 * Drives the time-clock screen: a workday moves between Stopped, Working and Paused, the screen
 * shows running worked and paused times, and each transition is stored as a record. Start,
 * pause/resume and finish come from the commands or from Autostart. Each closes the command gate,
 * optionally takes a location fix, signature or photo, then on a pool task sets a new
 * CurrentState, switches the one-second timers and calls SaveStateAsync to persist state, insert
 * the record, refresh the widget and sync. StartDate and PauseTime live in the AppState
 * preferences, so the clock survives restarts; CheckCurrentStateAsync refreshes them from the
 * latest log.
 */
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Plugin.FirebasePushNotifications;
using System.Timers;
using RegistroHorario.Models;
using RegistroHorario.Data;
using RegistroHorario.Views.Dialogs;
using RegistroHorario.Resx;
using RegistroHorario.Controls;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using System.Linq;
using Microsoft.Extensions.Configuration;
using static System.Environment;
using SkiaSharp;
using RegistroHorario.Helpers;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Shapes;

namespace RegistroHorario.ViewModels;

public class MainPageViewModel : BaseViewModel
{
    #region Private fields
    private readonly IPostNotificationPermissionService _postNotificationPermissionService;
    private INavigationService _navigationService;
    private string elpseTime = "00:00:00";
    private Color elapseTimeColor = Colors.Black;
    /// <summary>
    /// Shows --:-- whenever no pause is being timed; TimerPauseStop puts it back to that.
    /// </summary>
    private string elapsePausedTime = "--:--";
    private string _startSubtitle = "--:--";
    private string _stopTime = "--:--";
    private INotificationManagerService _notification;
    private bool isBusy;
    /// <summary>
    /// Gate shared by the three commands' CanExecute and by Autostart; it stays false while a
    /// transition runs, so a second tap or shortcut cannot start another one.
    /// </summary>
    private bool canChangeState = true;
    private bool _isReading;
    /// <summary>
    /// Each timer loop captures the source that is current when it starts. TimerStop and
    /// TimerPauseStop swap in a fresh source and cancel the old one, so the running loop ends on
    /// its next tick while a later start gets an uncancelled source.
    /// </summary>
    private CancellationTokenSource _CancellationTokenSource = new CancellationTokenSource();
    private CancellationTokenSource _CancellationTokenSourcePause = new CancellationTokenSource();
    private CurrentState currentState = null;
    private FlexDirection buttonsDirection = FlexDirection.Column;
    private bool _register = false;
    private User perfil = new User();
    private bool _fotoRequiered = false;
    private bool _firmaRequiered = false;
    private bool _captureLocation = false;
    /// <summary>
    /// Initial values come from AppSettings when the view model is built; later changes go through
    /// SetCameraMode and SetSpeechMode.
    /// </summary>
    private bool _isfrontCamera = AppSettings.IsFrontCamera;
    private bool _isSpeech = AppSettings.ReadUser;
    #endregion


    #region Public Fields
    public ICommand DisplayPendingCommand { get; private set; }
    public ICommand DiagnosticCommand { get; private set; }

    /// <summary>
    /// The pause button also resumes: while paused it shows Continue and the resume glyph.
    /// </summary>
    public string PauseText => CurrentState?.State == State.Paused ? AppResources.Continue : AppResources.Pause;

    public string PauseIconGlyph => CurrentState?.State == State.Paused ? "ResumeButton.png" : "PauseButton.png";

    public ICommand StartCommand { get; private set; }

    public ICommand PauseCommand { get; private set; }

    public ICommand StopCommand { get; private set; }

    public bool IsBusy
    {
        get => isBusy;
        set
        {
            isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    public string ElapseTime
    {
        get => elpseTime;
        set
        {
            elpseTime = value;
            OnPropertyChanged(nameof(ElapseTime));
        }
    }

    /// <summary>
    /// Notifies only on a real change, because ShowElapsedTime assigns the colour every second.
    /// </summary>
    public Color ElapseTimeColor
    {
        get => elapseTimeColor;
        set
        {
            if (value != elapseTimeColor)
            {
                elapseTimeColor = value;
                OnPropertyChanged(nameof(ElapseTimeColor));
            }
        }
    }

    public string ElapsePausedTime
    {
        get => elapsePausedTime;
        set
        {
            elapsePausedTime = value;
            OnPropertyChanged(nameof(ElapsePausedTime));
        }
    }

    /// <summary>
    /// Shows the stored start only while a workday is active: the time when it began today,
    /// otherwise the short date and time. Times are cut to five characters and trimmed, so '09:05
    /// AM' gives '09:05' and '9:05 AM' gives '9:05'; strings under five characters stay whole. In
    /// every other case the default '--:--' is returned.
    /// </summary>
    public string StartSubtitle
    {
        get
        {
            var subTitle = _startSubtitle;
            if (CurrentState != null && CurrentState.State != State.Stopped)
            {
                if (StartDate.Date == DateTime.Today)
                {
                    var hora = StartDate.ToShortTimeString();
                    subTitle = (hora.Length < 5) ? hora : hora.Substring(0, 5).Trim();
                }
                else
                    subTitle = StartDate.ToString("g");
            }
            return subTitle;
        }
    }

    /// <summary>
    /// Set only by FinishJornadaAsync, to the 24-hour stop time such as '17:30:05'.
    /// </summary>
    public string StopTime
    {
        get => _stopTime;
        private set
        {
            if (_stopTime != value)
            {
                _stopTime = value;
                OnPropertyChanged(nameof(StopTime));
            }
        }
    }

    /// <summary>
    /// Version and build joined by an underscore, prefixed with v.
    /// </summary>
    public string AppVersion => "v" + AppInfo.VersionString + "_" + AppInfo.BuildString;
    /// <summary>
    /// Long date with a literal 'de' between its parts; weekday and month names follow the current
    /// culture.
    /// </summary>
    public string Today => DateTime.Today.ToString("dddd, d 'de' MMMM 'de' yyyy");

    /// <summary>
    /// Also notifies BannerHeightRequest, whose value depends on orientation through IsPortrait.
    /// </summary>
    public FlexDirection ButtonsDirection
    {
        get => buttonsDirection;
        set
        {
            buttonsDirection = value;
            OnPropertyChanged(nameof(ButtonsDirection));
            OnPropertyChanged(nameof(BannerHeightRequest));
        }
    }

    /// <summary>
    /// Derived from ButtonsDirection: Column means portrait and Row means landscape. Setting it
    /// rewrites ButtonsDirection, which raises that property's notifications too.
    /// </summary>
    public bool IsPortrait
    {
        get => ButtonsDirection == FlexDirection.Column;
        set
        {
            ButtonsDirection = value ? FlexDirection.Column : FlexDirection.Row;
            OnPropertyChanged(nameof(IsPortrait));
        }
    }

    /// <summary>
    /// Phones: Android gets 100 in portrait and 70 in landscape, iOS 70 in portrait and 50 in
    /// landscape, any other platform 70. Non-phone idioms always get 100.
    /// </summary>
    public double BannerHeightRequest
    {
        get
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return !IsPortrait ? 70 : 100;
                    case Device.iOS:
                        return IsPortrait ? 70 : 50;
                    default:
                        return 70;
                }
            }
            else
                return 100;
        }
    }

    public ICommand CommandOpenBrowser { get; private set; }
    public Command CommandTopic { get; private set; }

    public bool IsWorking => CurrentState?.State == State.Working;

    public bool IsReading
    {
        get => _isReading;
        set
        {
            _isReading = value;
            OnPropertyChanged("IsReading");
        }
    }

    /// <summary>
    /// Every assignment notifies all state-derived properties, but changing State on the existing
    /// object notifies nothing, so transitions assign a new CurrentState. Command CanExecute is not
    /// re-queried here; CanInitiateNewChange does that.
    /// </summary>
    private CurrentState CurrentState
    {
        get => currentState;
        set
        {
            currentState = value;
            OnPropertyChanged("CurrentState");
            OnPropertyChanged("PauseIconGlyph");
            OnPropertyChanged("PauseText");
            OnPropertyChanged("CanStart");
            OnPropertyChanged("CanPause");
            OnPropertyChanged("CanFinish");
            OnPropertyChanged("IsWorking");
        }
    }

    public bool RegisterPending
    {
        get => _register;
        set
        {
            _register = value;
            OnPropertyChanged("RegisterPending");
        }
    }

    /// <summary>
    /// Total paused milliseconds of the current workday, kept in the AppState preferences so it
    /// survives restarts; 0 when never set.
    /// </summary>
    public double PauseTime
    {
        get { return Microsoft.Maui.Storage.Preferences.Get("pauseTicks", 0.0, "AppState"); }
        set { Microsoft.Maui.Storage.Preferences.Set("pauseTicks", value, "AppState"); }
    }

    /// <summary>
    /// Workday start, kept in the AppState preferences. With nothing stored the getter returns the
    /// current time, so reads keep changing until a value is saved.
    /// </summary>
    public DateTime StartDate
    {
        get { return Microsoft.Maui.Storage.Preferences.Get("startDate", DateTime.Now, "AppState"); }
        set
        {
            Microsoft.Maui.Storage.Preferences.Set("startDate", value, "AppState");
            OnPropertyChanged(nameof(StartSubtitle));
        }
    }

    /// <summary>
    /// Holds the fix taken by the most recent transition that captured location, or null when none
    /// was obtained.
    /// </summary>
    public Location CurrentLocation
    {
        get;
        internal set;
    }

    /// <summary>
    /// Start is allowed only from Stopped, and pause/resume from any state but Stopped, including a
    /// null state; finish is allowed only while Working.
    /// </summary>
    public bool CanStart => CurrentState?.State == State.Stopped;

    public bool CanPause => CurrentState?.State != State.Stopped;

    public bool CanFinish => CurrentState.State == State.Working;

    public string ModeButtonText { get; private set; }

    public bool Paused => CurrentState?.State == State.Paused;

    public string PauseColor { get; private set; }

    public string PauseBgColor { get; private set; }

    public string ModeGlyph { get; private set; }
    /// <summary>
    /// Perfil and the three requirement flags below raise no change notification; the constructor
    /// fills the flags from the profile in office mode and from AppSettings otherwise.
    /// </summary>
    public User Perfil
    {
        get => perfil; set
        {
            perfil = value;
        }
    }

    public bool FotoRequiered
    {
        get => _fotoRequiered; set
        {
            _fotoRequiered = value;
        }
    }

    public bool FirmaRequiered
    {
        get => _firmaRequiered; set
        {
            _firmaRequiered = value;
        }
    }

    public bool CaptureLocation
    {
        get => _captureLocation; set
        {
            _captureLocation = value;
        }
    }

    /// <summary>
    /// Passed to PhotoDialogPage as the selected camera when a photo is required.
    /// </summary>
    public bool IsFrontCamera
    {
        get => _isfrontCamera;
        set
        {
            if (_isfrontCamera != value)
            {
                _isfrontCamera = value;
                OnPropertyChanged(nameof(IsFrontCamera));
            }
        }
    }

    public bool IsSpeech
    {
        get => _isSpeech;
        set
        {
            if (_isSpeech != value)
            {
                _isSpeech = value;
                OnPropertyChanged(nameof(IsSpeech));
            }
        }
    }

    #endregion
    /// <summary>
    /// Resolves services from App.Services, which must already be built. In office mode the profile
    /// from preferences supplies the flags and the state, with a new CurrentState when the profile
    /// has none; otherwise the state comes from GetState. The notification permission service is
    /// resolved only on Android and the notification manager only on iOS. UpdateStateUI then
    /// restores the clock and timers for the loaded state.
    /// </summary>
    public MainPageViewModel()
    {
        if (AppSettings.IsModeOffice) Perfil = GetUser();
        if (DeviceInfo.Platform == DevicePlatform.Android)
            _postNotificationPermissionService = App.Services.GetRequiredService<IPostNotificationPermissionService>();
        _navigationService = App.Services.GetRequiredService<INavigationService>();
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            _notification = App.Services.GetRequiredService<INotificationManagerService>();
        FotoRequiered = AppSettings.IsModeOffice && Perfil != null ? Perfil.FotoRequiered : AppSettings.FotoRequiered;
        FirmaRequiered = AppSettings.IsModeOffice && Perfil != null ? Perfil.FirmaRequiered : AppSettings.FirmaRequiered;
        CaptureLocation = AppSettings.IsModeOffice && Perfil != null ? Perfil.CaptureLocation : AppSettings.CaptureLocation;
        CurrentState = AppSettings.IsModeOffice ? (Perfil != null && Perfil.CurrentState != null ? Perfil.CurrentState : new CurrentState()) : GetState();

        StartCommand = new Command(async () => await StartJornadaAsync(), () => canChangeState && CanStart);
        // PauseCommand receives the tapped GlyphButton as its parameter and forwards it to
        // PauseJornadaAsync.
        PauseCommand = new Command<GlyphButton>(async (sender) => await PauseJornadaAsync(sender), (sender) => canChangeState && CanPause);
        StopCommand = new Command(async () => await FinishJornadaAsync(), () => canChangeState && CanFinish);
        DisplayPendingCommand = new Command(async () => await OpenInformationPending());
        // In office mode this button replaces the main page with the office login page instead of
        // opening the browser.
        CommandOpenBrowser = new Command(async () =>
        {
            
            if (AppSettings.IsModeOffice)
                Application.Current.MainPage = new LoginOfficePage(null);
            else
                await OpenBrowserAsync();
        });
        CommandTopic = new Command(() => SendTopicLink());
        UpdateStateUI();
    }

    /// <summary>
    /// Shows the subscribed push topics in an alert, sorted, numbered from 1 and each preceded by a
    /// line break; null entries are skipped and do not use a number. For example, topics b and a
    /// give the lines '1)a' and '2)b'. Nothing is shown when the topic list is null.
    /// </summary>
    private void SendTopicLink()
    {
        var pushSubs = CrossFirebasePushNotification.Current.SubscribedTopics;
        if (pushSubs != null)
        {
            List<string> sortedTopics = pushSubs.OrderBy(s => s).ToList();
            string topics = "";
            var counter = 1;
            foreach(var topic in sortedTopics)
            {
                if (topic != null)
                {
                    topics = topics + "\n" + counter + ")" + topic;
                    counter++;
                }
            }
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Topics", topics, "ok"));
        }
    }

    /// <summary>
    /// Handles a shortcut action outside office mode only. The time action speaks the worked time.
    /// Otherwise the action must fit the current state: Pause or Stop while Working, Continue while
    /// Paused, Play while Stopped. Any other non-empty action gets an alert naming the actions the
    /// state allows. A fitting action does nothing while the command gate is closed.
    /// AppSettings.DisableConfirm is passed as fromShortcut, so prompts are skipped only when that
    /// setting is on.
    /// </summary>
    public async void Autostart(string shortcutaction)
    {
        if (!AppSettings.IsModeOffice)
        {
            if (!string.IsNullOrEmpty(shortcutaction) && shortcutaction == AppSettings.TimeShortcutSiri)
            {
                var textToRead = TranscriptionElapseTime(ElapseTime);
                // Falls back to the raw ElapseTime text when the transcription is empty.
                if (string.IsNullOrEmpty(textToRead)) textToRead = ElapseTime;
                TextToSpeechElapsed(textToRead);
            }
            else
            {
                var error = "";
                var fromShortcut = AppSettings.DisableConfirm;
                if (!string.IsNullOrEmpty(shortcutaction) && CurrentState != null)
                {
                    switch (CurrentState.State)
                    {
                        case State.Working:
                            if (shortcutaction == AppSettings.PauseShortcutSiri) { if (canChangeState && CanPause) await PauseJornadaAsync(null, fromShortcut); }
                            else
                                if (shortcutaction == AppSettings.StopShortcutSiri) { if (canChangeState && CanFinish) await FinishJornadaAsync(fromShortcut); }
                            else
                                error = AppResources.StartOfWorkday + ":" + AppResources.InStatusOnly + " " + AppResources.Pause + "/" + AppResources.Stop + " " + AppResources.Workday;
                            break;
                        case State.Paused:
                            if (shortcutaction == AppSettings.ContinueShortcutSiri) { if (canChangeState && CanPause) await PauseJornadaAsync(null, fromShortcut); }
                            else
                                error = AppResources.WorkdayPaused + ":" + AppResources.InStatusOnly + " " + AppResources.Continue + " " + AppResources.Workday;
                            break;
                        case State.Stopped:
                            if (shortcutaction == AppSettings.PlayShortcutSiri) { if (canChangeState && CanStart) await StartJornadaAsync(fromShortcut); }
                            else
                                error = AppResources.WorkdayFinished + ":" + AppResources.InStatusOnly + " " + AppResources.Start + " " + AppResources.Workday;
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(error))
                    Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Acción no disponible", error, "ok"));
            }
        }
    }

    /// <summary>
    /// Replaces the profile from JSON and adopts its CurrentState, which refreshes the
    /// state-derived bindings but restarts no timer. If deserialising throws, the previous profile
    /// and state stay.
    /// </summary>
    public void UpdateProfile(string ProfileInfo)
    {
        try
        {
            Perfil = JsonConvert.DeserializeObject<User>(ProfileInfo);
            if (Perfil != null)
                CurrentState = Perfil.CurrentState;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Offered when a transition needs a location fix but none was obtained: the user can open the
    /// app settings or see the current position on a map. If the position still cannot be read, or
    /// reading throws, a maps web page opens instead; Cancel does nothing. Callers start it without
    /// awaiting, after already abandoning the transition.
    /// </summary>
    private async void DiagnosticAsync()
    {
        var options = new List<string> { AppResources.goSettings, AppResources.OpenLocation };
        string option = await Application.Current.MainPage!.DisplayActionSheet(AppResources.UbicationNotVisible, AppResources.Cancel, null, options.ToArray());
        if (option == AppResources.goSettings)
            AppInfo.ShowSettingsUI();
        else
            if (option == AppResources.OpenLocation)
            {
                try
                {
                    var location = await GetLocationAsync();
                    if (location != null)
                        await Map.OpenAsync(location.Latitude, location.Longitude);
                    else
                        await Launcher.OpenAsync(new Uri("https://www.google.com/maps"));
                }
                catch (Exception)
                {
                    await Launcher.OpenAsync(new Uri("https://www.google.com/maps"));
                }
            }
    }

    /// <summary>
    /// Sync starts only if the user accepts; SyncPending is not awaited, so this returns before the
    /// sync finishes.
    /// </summary>
    private async Task OpenInformationPending()
    {
        if (await Application.Current!.MainPage!.DisplayAlert(AppResources.Information, AppResources.EventsPending, AppResources.Sync, AppResources.Cancel))
            SyncPending();
    }

    /// <summary>
    /// Awaits the app's sync job, then starts notification scheduling without awaiting it, reopens
    /// the command gate and refreshes RegisterPending. After ConfigureAwait(false) the rest may run
    /// on a pool thread; CanInitiateNewChange posts its RegisterPending update to the main thread.
    /// Exceptions are swallowed and leave the gate unchanged; IsBusy is cleared either way.
    /// </summary>
    public async void SyncPending()
    {
        IsBusy = true;
        try
        {
            await ((App)Application.Current!).RunSyncJob().ConfigureAwait(false);
            ((App)Application.Current).RunScheduleNotificationsJob().ConfigureAwait(false);
            CanInitiateNewChange(true);
        }
        catch (Exception)
        {
        }
        IsBusy = false;
    }

    /// <summary>
    /// Restores the clock for the current state. Working restarts the worked-time timer. Paused
    /// shows the worked time frozen at the pause start and starts the pause timer. Stopped shows
    /// the final worked time if the day ended today after it started (Begin then holds the stop
    /// time), otherwise resets the display to 00:00:00. Nothing happens while CurrentState is null.
    /// </summary>
    private void UpdateStateUI()
    {
        if (CurrentState != null)
        {
            switch (CurrentState.State)
            {
                case State.Working:
                    TimerStart();
                    break;
                case State.Paused:
                    ShowElapsedTime(CurrentState.Begin);
                    TimerPauseStart();
                    break;
                case State.Stopped:
                    if (CurrentState.Begin.Date == DateTime.Today && CurrentState.Begin > StartDate)
                        ShowElapsedTime(CurrentState.Begin);
                    else
                        ClearTimer();
                    break;
            }
        }
    }

    /// <summary>
    /// On a pool task, loads the latest log for the current state, per user in office mode, with id
    /// 0 when no profile is stored. It copies the log's start and total pauses into StartDate and
    /// PauseTime. For a stopped day with an end entry, Begin is moved to that end time without a
    /// state notification, so UpdateStateUI can show the final worked time. The clock is then
    /// refreshed on the main thread, and the widget service, when registered, receives the state.
    /// </summary>
    public async Task CheckCurrentStateAsync()
    {

        await Task.Run(async () =>
        {
            if (CurrentState != null)
            {
                var userId = 0;
                if (AppSettings.IsModeOffice)
                {
                    string profileString = Preferences.Get("Profile", "");
                    if (!string.IsNullOrEmpty(profileString))
                    {
                        User user = JsonConvert.DeserializeObject<User>(profileString);
                        if(user != null)
                            userId = user.IdUsuario;
                    }
                }
                var log = AppSettings.IsModeOffice ? await DBManager.Shared.GetCurrentLogProfileAsync(CurrentState.State, userId) : await DBManager.Shared.GetCurrentLogAsync(CurrentState.State);
                if (log != null)
                {
                    StartDate = log.Inicio.Fecha;

                    log.ComputePuasas();
                    PauseTime = log.PausasTotal.TotalMilliseconds;

                    if (CurrentState.State == State.Stopped && log.Fin != null)
                        currentState.Begin = log.Fin.Fecha;
                }

                MainThread.BeginInvokeOnMainThread(() => UpdateStateUI());

                // Actualizar el Widget
                var widgetService = DependencyService.Get<IWidgetService>();
                widgetService?.UpdateWidgetInfo(CurrentState, PauseTime, StartDate);
            }
        });
    }

    public bool ShouldAnimatedClock()
    {
        return (CurrentState?.State == State.Working);
    }

    /// <summary>
    /// Reads the persisted state JSON from the AppState preferences; a missing, empty, unparsable
    /// or JSON-null value yields a new CurrentState, so the result is never null.
    /// </summary>
    private CurrentState GetState()
    {
        string stateString = Preferences.Get("CurrentState", null, "AppState");

        if (!string.IsNullOrEmpty(stateString))
        {
            try
            {
                CurrentState state = JsonConvert.DeserializeObject<CurrentState>(stateString);
                if (state != null) return state;
            }
            catch (Exception)
            {
            }
        }
        return new CurrentState();
    }

    /// <summary>
    /// Reads the profile JSON from the default preferences store, not AppState; any missing or
    /// unreadable value yields a new User, so the result is never null.
    /// </summary>
    private User GetUser()
    {
        string profileString = Preferences.Get("Profile", null);

        if (!string.IsNullOrEmpty(profileString))
        {
            try
            {
                User user = JsonConvert.DeserializeObject<User>(profileString);
                if (user != null) return user;
            }
            catch (Exception)
            {
            }
        }
        return new User();
    }
    /// <summary>
    /// Persists one transition. The record's time is CurrentState.Begin, so callers assign the new
    /// state before calling. Steps in order: reverse-geocode the location into an address when
    /// there is one; build the record, adding user id and serial in office mode (0 and empty when
    /// unknown); save the state JSON; update the profile's Begin and State; insert the record;
    /// broadcast ReloadRegistrosMessage; refresh the widget. Finally it runs sync and starts
    /// notification scheduling, ignoring their failures. Nothing happens while CurrentState is
    /// null.
    /// </summary>
    private async Task SaveStateAsync(RegistroTipo tipo, LatLong location, string signature = null, string photo = null)
    {
        if (CurrentState != null)
        {
            var address = "";
            if (location != null)
                address = await AddressFromLocationAsync(location.Latitude, location.Longitude);

            // Guardar el registro
            Registro registro = new Registro
            {
                Fecha = CurrentState.Begin,
                RTipo = tipo,
                ITipo = (int)tipo,
                Firma = signature,
                Foto = photo,
                Location = location,
                Direccion = address,
                Pin = AppSettings.Pin,
                Version = AppInfo.VersionString
            };

            if (AppSettings.IsModeOffice)
            {
                registro.UserId = (Perfil != null && Perfil.IdUsuario>0) ? Perfil.IdUsuario : 0;
                registro.Serial = (Perfil != null && !string.IsNullOrEmpty(Perfil.Serial)) ? Perfil.Serial : "";
            }

            // Saved before the database writes, so the new state persists even if an insert below
            // throws.
            Preferences.Set("CurrentState", JsonConvert.SerializeObject(CurrentState), "AppState");
            // UpdateProfile leaves Perfil null for a JSON null; the record is still stored.
            if (Perfil != null)
            {
                Perfil.Begin = CurrentState.Begin;
                Perfil.State = CurrentState.State;
                await DBManager.Shared.UpdateAsync<User>(Perfil);
            }
            await DBManager.Shared.InsertAsync<Registro>(registro);

            MessagingCenter.Send(Application.Current, AppSettings.ReloadRegistrosMessage);

            // Actualizar el Widget
            var widgetService = DependencyService.Get<IWidgetService>();
            widgetService?.UpdateWidgetInfo(CurrentState, PauseTime, StartDate);

            try
            {
                await ((App)Application.Current!).RunSyncJob().ConfigureAwait(false);
                ((App)Application.Current)!.RunScheduleNotificationsJob().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Joins the first placemark's non-empty parts with commas, from street to country; for
    /// example, street S, number 1, postcode P and country C give 'S,1,P,C'. Locality and admin
    /// areas are included when set. Any failure returns an empty string.
    /// </summary>
    private async Task<string> AddressFromLocationAsync(double latitude, double longitude)
    {
        string address = "";
        try
        {
            Placemark? placemark = (await Geocoding.GetPlacemarksAsync(latitude, longitude))?.FirstOrDefault();
            if (placemark != null)
            {
                if (!string.IsNullOrEmpty(placemark.Thoroughfare)) address = placemark.Thoroughfare + ",";
                if (!string.IsNullOrEmpty(placemark.SubThoroughfare)) address = address + placemark.SubThoroughfare + ",";
                if (!string.IsNullOrEmpty(placemark.PostalCode)) address = address + placemark.PostalCode + ",";
                if (!string.IsNullOrEmpty(placemark.Locality)) address = address + placemark.Locality + ",";
                if (!string.IsNullOrEmpty(placemark.SubAdminArea)) address = address + placemark.SubAdminArea + ",";
                if (!string.IsNullOrEmpty(placemark.AdminArea)) address = address + placemark.AdminArea + ",";
                if (!string.IsNullOrEmpty(placemark.CountryName)) address = address + placemark.CountryName + ",";
                // Drops the final comma. When every part is empty, Remove(-1) throws and the catch
                // below returns the empty address.
                address = address.Remove(address.Length - 1);
            }
        }
        catch (FeatureNotSupportedException)
        {
        }
        catch (Exception)
        {
        }
        return address;
    }
    /// <summary>
    /// Starts a workday, only from Stopped. First it closes the command gate. If the state's Begin
    /// (the last stop time) falls today or later, it asks before starting again, unless called from
    /// a shortcut. On Android it checks notification permission, and in office mode it requires
    /// internet. If location capture is on, it gets a fix or aborts with the diagnostic sheet.
    /// Then, unless called from a shortcut, it requires a signature, else a photo, else a
    /// confirmation. Each early return and each refusal reopens the gate.
    /// </summary>
    private async Task StartJornadaAsync(bool fromShortcut = false)
    {
        if (CurrentState != null && CurrentState.State != State.Stopped)
            return;

        CanInitiateNewChange(false);

        if (CurrentState != null)
        {
            if (CurrentState.Begin.Date >= DateTime.Today && !fromShortcut)
            {
                if (!await Application.Current!.MainPage!.DisplayAlert(AppResources.Caution, AppResources.WorkdayFinished + "\n" + AppResources.InitAgain, AppResources.Start, AppResources.Cancelar))
                {
                    CanInitiateNewChange(true);
                    return;
                }
            }
        }

        if (Device.RuntimePlatform == Device.Android)
        {
            await _postNotificationPermissionService.CheckAndRequestPermissions();
        }

        if (AppSettings.IsModeOffice && Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            Device.BeginInvokeOnMainThread(() => Application.Current!.MainPage!.DisplayAlert(AppResources.ConnectionError, AppResources.CheckConnection, "OK"));
            CanInitiateNewChange(true);
            return;
        }

        var bContinue = true;
        string signature = null;
        string photo = null;
        LatLong location = null;

        if (CaptureLocation)
        {
            CurrentLocation = await GetLocationAsync();

            if (CurrentLocation != null)
                location = new LatLong(CurrentLocation);

            // On desktop a missing fix does not block; the record just has no location.
            if (location == null && DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
            {
                bContinue = false;
                DiagnosticAsync();
            }
        }

        if (bContinue)
        {

            if (!fromShortcut)
            {
                if (FirmaRequiered)
                {
                    var dResult = await new SignatureDialog
                    {
                        Title = AppResources.Start,
                        MessageText = AppResources.WishContinue,
                        PositiveText = AppResources.Continue,
                        NegativeText = AppResources.Cancelar
                    }.Show(_navigationService);
                    bContinue = dResult.Ok;
                    signature = dResult.Value;
                }
                else
                {
                    if (FotoRequiered)
                    {
                        var dResult = await new PhotoDialogPage
                        {
                            Title = AppResources.Start,
                            MessageText = AppResources.WishContinue,
                            PositiveText = AppResources.Continue,
                            NegativeText = AppResources.Cancelar,
                            CameraSelected = IsFrontCamera,
                        }.Show(_navigationService);
                        bContinue = dResult.Ok;
                        photo = dResult.Value;
                    }
                    else
                        bContinue = await Application.Current!.MainPage!.DisplayAlert(AppResources.Start, AppResources.WishContinue, AppResources.Continue, AppResources.Cancelar);
                }
            }
        }

        if (bContinue)
        {
            // Set on the current object before the background step, so a repeated call now returns
            // at the first check even though no notification is raised yet.
            CurrentState.State = State.Working;
            IsBusy = true;

            // CurrentState must be replaced before SaveStateAsync, which takes the record time
            // from its Begin. These assignments run on a pool thread, while timers and messages
            // are posted to the main thread. StartDate reads the clock separately from Begin, so
            // the two can differ slightly.
            await Task.Run(async () =>
            {
                CurrentState = new CurrentState() { State = State.Working, Begin = DateTime.Now };

                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send(this, AppSettings.PlayMessage);
                    TimerStart();
                });

                PauseTime = 0;
                StartDate = DateTime.Now;
                Console.WriteLine("Estoy iniciado");

                await SaveStateAsync(RegistroTipo.Inicio, location, signature, photo);

                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    CanInitiateNewChange(true);
                    IsBusy = false;
                });

            });
        }
        else
        {
            CanInitiateNewChange(true);
        }
    }

    /// <summary>
    /// Toggles between Working and Paused. Pausing asks for a reason, unless the call comes from a
    /// shortcut, and then for confirmation; resuming only confirms. The record type is InicioPausa when
    /// pausing and FinPausa when resuming.
    /// </summary>
    private async Task PauseJornadaAsync(GlyphButton sender = null, bool fromShortcut = false)
    {
        // Closed before any await, so no other transition can start while this one waits on the
        // network check, permissions, location or dialogs.
        CanInitiateNewChange(false);

        if (AppSettings.IsModeOffice && Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Application.Current!.MainPage!.DisplayAlert(AppResources.ConnectionError, AppResources.CheckConnection, "OK"));
            CanInitiateNewChange(true);
            return;
        }

        if (Device.RuntimePlatform == Device.Android)
        {
            await _postNotificationPermissionService.CheckAndRequestPermissions();
        }

        // Read once, before the awaits; every later branch uses this direction.
        var wasPaused = CurrentState.State == State.Paused;
        var bContinue = true;
        // A non-null LatLong is required because the activity id and name are assigned on it below
        // even when no fix is taken.
        LatLong location = new LatLong();

        if (CaptureLocation)
        {
            CurrentLocation = await GetLocationAsync();

            if (CurrentLocation != null)
                location = new LatLong(CurrentLocation);

            // location is never null here, so the missing fix is read from CurrentLocation.
            if (CurrentLocation == null && DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
            {
                bContinue = false;
                DiagnosticAsync();
            }
        }

        if (bContinue)
        {
            string reasonPause = "";
            // A reason is picked only when starting a pause from the UI; choosing Cancel there
            // ends the flow. With no configured activities the reason is empty and the flow goes
            // on to the confirmation. The confirmation text is the selected activity's name when
            // set, else the generic question. A shortcut skips both the reason and the
            // confirmation.
            if (!wasPaused && !fromShortcut) reasonPause = await ReasonforPauseAsync();
            if (fromShortcut ||
                (reasonPause != AppResources.Cancel &&
                (await Application.Current!.MainPage!.DisplayAlert(wasPaused ? AppResources.Starting : AppResources.Pausing,
                    AppSettings.ActividadSeleccionada!=null && !string.IsNullOrEmpty(AppSettings.ActividadSeleccionada.Nombre)? AppSettings.ActividadSeleccionada.Nombre : AppResources.WishContinue
                    , AppResources.Continue, AppResources.Cancelar))))
            {
                IsBusy = true;

                await Task.Run(async () =>
                {
                    var now = DateTime.Now;
                    // Resuming adds the pause just ended to the total and cancels the three
                    // reminders; for example, 600000 ms stored plus a 15-minute pause gives
                    // 1500000 ms. Starting a pause schedules reminders 30, 60 and 90 minutes ahead
                    // under ids 2, 3 and 4. Reminders are skipped on Android.
                    if (wasPaused)
                    {
                        //since last pause
                        PauseTime = PauseTime + (now - CurrentState.Begin).TotalMilliseconds;
                        if (DeviceInfo.Platform != DevicePlatform.Android)
                        {
                            _notification.CancelNotification(2);
                            _notification.CancelNotification(3);
                            _notification.CancelNotification(4);
                        }
                    }
                    else
                        if (DeviceInfo.Platform != DevicePlatform.Android)
                    {
                        CreatePauseNotification(2, 30);
                        CreatePauseNotification(3, 60);
                        CreatePauseNotification(4, 90);
                    }

                    // Begin now marks the start of this pause or of the resumed work; the pause
                    // clock and the next resume measure from it.
                    CurrentState = new CurrentState() { State = wasPaused ? State.Working : State.Paused, Begin = now };

                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send(this, wasPaused ? AppSettings.PlayMessage : AppSettings.PauseMessage);

                        if (wasPaused)
                        {
                            TimerPauseStop();
                            TimerStart();
                            Console.WriteLine("PAUSADO");
                        }
                        else
                        {
                            TimerStop();
                            TimerPauseStart();
                            Console.WriteLine(" noPAUSADO");
                        }
                    });

                    // The most recently selected activity, kept in AppSettings, is attached to
                    // both pause-start and pause-end records.
                    if (AppSettings.ActividadSeleccionada != null)
                    {
                        location.IdPause = AppSettings.ActividadSeleccionada.Id;
                        location.NamePause = AppSettings.ActividadSeleccionada.Nombre;
                    }

                    await SaveStateAsync(wasPaused ? RegistroTipo.FinPausa : RegistroTipo.InicioPausa, location);


                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        CanInitiateNewChange(true);
                        IsBusy = false;

                    });

                    // PauseColor is White while paused and DarkBlue after resuming.
                    if (!wasPaused)
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                            PauseColor = "White");
                    else
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                            PauseColor = "DarkBlue");
                });
            }
            else
                CanInitiateNewChange(true);
        }
        else
            CanInitiateNewChange(true);
    }

    /// <summary>
    /// Shows the configured activity names and returns the chosen text, showing the sheet again
    /// while it returns null, so only a name or Cancel ends it. The matching activity becomes
    /// AppSettings.ActividadSeleccionada, the first one when names repeat. After Cancel, or with no
    /// activities, a placeholder with Id -1 and an empty name is stored, and Cancel or an empty
    /// string is returned.
    /// </summary>
    private async Task<string> ReasonforPauseAsync()
    {
        String option = "";
        Actividad selection = new Actividad
        {
            Id = -1,
            Nombre = ""
        };
        List<string> options = new List<string>();
        var activities = AppSettings.Actividades;

        if (activities != null && activities.Any())
        { 
            foreach (var activity in activities)
            {
                options.Add(activity.Nombre);
            }

            if (options != null && options.Count() > 0)
            {
                option = await Application.Current!.MainPage!.DisplayActionSheet(AppResources.SelectOption,
                    AppResources.Cancel, null, options.ToArray());

                while (option == null)
                {
                    option = await Application.Current!.MainPage!.DisplayActionSheet(AppResources.SelectOption,
                        AppResources.Cancel, null, options.ToArray());
                }

                if (option != AppResources.Cancel)
                {
                    selection = activities.Where(a => a.Nombre == option).FirstOrDefault();
                }

            }
        }
        if (selection != null)
        {
            AppSettings.ActividadSeleccionada = selection;

        }

        return option;
    }

    private void ConfigEndNotification()
    {
        try
        {
            //Notification Config
            NotificationConfig notificationConfig = AppSettings.NotificationConfig;

            if (notificationConfig != null && notificationConfig.IsActive)
            {
                DateTime dStartDay = StartDate.AddMilliseconds(PauseTime);
                DateTime tsEndTimeNotify = dStartDay + notificationConfig.TotalTime;
                // Notification 5 minutes before it's time 
                tsEndTimeNotify = tsEndTimeNotify.AddMinutes(-5);

                var fixTime = notificationConfig.EndTime;

                if (fixTime.Hours > 0) // If endTime was setup
                {
                    var fixEndTime = DateTime.Today.AddHours(fixTime.Hours);
                    if (DateTime.Compare(DateTime.Now, fixEndTime) > 0)
                        fixEndTime = fixEndTime.AddDays(1);

                    tsEndTimeNotify = fixEndTime.AddMinutes(fixTime.Minutes);
                }
            }
        }
        catch (Exception ex)
        {
            ex.Message.ToString();
        }
    }

    /// <summary>
    /// Ends a workday, only from Working. It runs the same gate, permission, office internet,
    /// location and signature/photo/confirmation steps as StartJornadaAsync, with the permission
    /// check here coming before the internet check. The new Stopped state's Begin records the stop
    /// time, which UpdateStateUI and StartJornadaAsync later compare with today.
    /// </summary>
    private async Task FinishJornadaAsync(bool fromShortcut = false)
    {
        if (CurrentState == null || CurrentState.State != State.Working)
            return;

        CanInitiateNewChange(false);

        if (Device.RuntimePlatform == Device.Android)
        {
            await _postNotificationPermissionService.CheckAndRequestPermissions();
        }

        if (AppSettings.IsModeOffice && Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            Device.BeginInvokeOnMainThread(() => Application.Current!.MainPage!.DisplayAlert(AppResources.ConnectionError, AppResources.CheckConnection, "OK"));
            CanInitiateNewChange(true);
            return;
        }

        var bContinue = true;

        string signature = null;
        string photo = null;
        LatLong location = null;

        if (CaptureLocation)
        {
            CurrentLocation = await GetLocationAsync();

            if (CurrentLocation != null)
                location = new LatLong(CurrentLocation);

            if (location == null && DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
            {
                bContinue = false;
                DiagnosticAsync();
            }
        }

        if (bContinue)
        {
            if (!fromShortcut)
            {
                if (FirmaRequiered)
                {
                    var dResult = await new SignatureDialog
                    {
                        Title = AppResources.EndworkDay,
                        MessageText = AppResources.WishContinue,
                        PositiveText = AppResources.Continue,
                        NegativeText = AppResources.Cancelar
                    }.Show(_navigationService);
                    bContinue = dResult.Ok;
                    signature = dResult.Value;

                }
                else
                {
                    if (FotoRequiered)
                    {
                        var dResult = await new PhotoDialogPage
                        {
                            Title = AppResources.EndworkDay,
                            MessageText = AppResources.WishContinue,
                            PositiveText = AppResources.Continue,
                            NegativeText = AppResources.Cancelar,
                            CameraSelected = IsFrontCamera
                        }.Show(_navigationService);
                        bContinue = dResult.Ok;
                        photo = dResult.Value;
                    }
                    else
                    bContinue = await Application.Current!.MainPage!.DisplayAlert(AppResources.EndworkDay, AppResources.WishContinue, AppResources.Continue, AppResources.Cancelar);
                }
            }
        }

        if (bContinue)
        {
            IsBusy = true;
            await Task.Run(async () =>
            {
                CurrentState = new CurrentState() { State = State.Stopped, Begin = DateTime.Now };

                StopTime = DateTime.Now.ToString("HH:mm:ss");
                // On platforms other than Android, the stop message and a timer stop are also
                // posted to the main thread; the direct TimerStop below runs everywhere.
                if (Device.RuntimePlatform != "Android")
                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send(this, AppSettings.StopMessage);

                        TimerStop();
                    });


                TimerStop();
                Console.WriteLine("FINISH JORNADA");
                await SaveStateAsync(RegistroTipo.Fin, location, signature, photo);

                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    CanInitiateNewChange(true);
                    IsBusy = false;

                });
            });
        }

        else
        {
            CanInitiateNewChange(true);
        }
    }

    /// <summary>
    /// Opens or closes the gate and makes all three commands re-query CanExecute, so buttons update
    /// at once. AppSettings.AnyRegisterPending is read on the calling thread and posted to
    /// RegisterPending on the main thread.
    /// </summary>
    private void CanInitiateNewChange(bool value)
    {
        canChangeState = value;
        ((Command)StartCommand).ChangeCanExecute();
        ((Command)PauseCommand).ChangeCanExecute();
        ((Command)StopCommand).ChangeCanExecute();
        var registerPend = AppSettings.AnyRegisterPending;
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => RegisterPending = registerPend);
    }

    /// <summary>
    /// Calls UpdateElapseTime on every one-second tick until the source captured here is cancelled
    /// by TimerStop. Each call starts another loop, and all loops started before the same TimerStop
    /// end together.
    /// </summary>
    private void TimerStart()
    {
        var CTS = _CancellationTokenSource;

        Device.StartTimer(new TimeSpan(0, 0, 1), () =>
        {
            if (CTS.IsCancellationRequested)
                return false;

            UpdateElapseTime();

            return true;
        });
    }

    /// <summary>
    /// Same loop as TimerStart, but for the paused time; TimerPauseStop ends it.
    /// </summary>
    private void TimerPauseStart()
    {
        var CTS = _CancellationTokenSourcePause;

        Device.StartTimer(new TimeSpan(0, 0, 1), () =>
        {
            if (CTS.IsCancellationRequested)
                return false;

            UpdatedElapsedPausedTime();

            return true;
        });
    }

    private void UpdateElapseTime()
    {
        ShowElapsedTime(DateTime.Now);
    }

    /// <summary>
    /// Worked time is finishDate minus StartDate shifted by PauseTime: a start at 08:00, 1800000 ms
    /// paused and a finish at 12:00 give 3 h 30 min. The text turns orange once it exceeds the
    /// configured total time, and stays black otherwise or with no config. Results are posted to
    /// the main thread, so this may be called from any thread.
    /// </summary>
    private void ShowElapsedTime(DateTime finishDate)
    {
        var elapse = finishDate - StartDate.AddMilliseconds(PauseTime);

        NotificationConfig notitifcationConfig = AppSettings.NotificationConfig;

        Color color = Colors.Black;
        if (notitifcationConfig != null)
        {
            if (elapse > notitifcationConfig.TotalTime)
                color = Colors.Orange;
        }

        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            ElapseTime = elapse.ToWTAString();
            ElapseTimeColor = color;
        });
    }

    /// <summary>
    /// Measures from CurrentState.Begin, which holds the pause start while Paused, and re-notifies
    /// PauseText on each tick.
    /// </summary>
    private void UpdatedElapsedPausedTime()
    {
        if (CurrentState != null)
        {
            var elapse = DateTime.Now - CurrentState.Begin;

            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                ElapsePausedTime = elapse.ToWTAString();
                OnPropertyChanged(nameof(PauseText));
            });
        }
    }

    /// <summary>
    /// Swaps in a fresh source atomically and cancels the old one, ending the running loop while
    /// the next TimerStart gets an uncancelled source.
    /// </summary>
    private void TimerStop()
    {
        Interlocked.Exchange(ref _CancellationTokenSource, new CancellationTokenSource()).Cancel();
    }

    private void TimerPauseStop()
    {
        Interlocked.Exchange(ref _CancellationTokenSourcePause, new CancellationTokenSource()).Cancel();

        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            ElapsePausedTime = "--:--";
        });

    }

    /// <summary>
    /// Resets the worked-time display; no timer is stopped here.
    /// </summary>
    private void ClearTimer()
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            ElapseTime = "00:00:00";
            ElapseTimeColor = Colors.Black;
        });
    }

    /// <summary>
    /// Uses the last known position when it is under five minutes old; otherwise it requests a
    /// medium-accuracy fix and returns null if that fix comes from a mock provider. Unsupported or
    /// disabled location, denied permission or any other failure also returns null.
    /// </summary>
    private async Task<Location?> GetLocationAsync()
    {
        try
        {
            var location = await Geolocation.GetLastKnownLocationAsync();

            if (location == null || DateTime.Now - location.Timestamp > TimeSpan.FromMinutes(5))
            {
                location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                if (location != null && location.IsFromMockProvider)
                    return null;
            }
            return location;
        }
        catch (FeatureNotSupportedException)
        {
        }
        catch (FeatureNotEnabledException)
        {
        }
        catch (PermissionException)
        {
        }
        catch (Exception)
        {
        }
        return null;
    }

    private async Task OpenBrowserAsync()
    {
        // Opens the web panel in the system-preferred browser with the title shown, coloured from
        // the PrimaryColor and TextColor resources. Each resource must exist and hold a Color, or
        // the lookup or cast throws.
        await Browser.OpenAsync("http://timepanel.example/panel/global.php", new BrowserLaunchOptions
        {
            LaunchMode = BrowserLaunchMode.SystemPreferred,
            TitleMode = BrowserTitleMode.Show,
            PreferredToolbarColor = (Color)Application.Current!.Resources["PrimaryColor"],
            PreferredControlColor = (Color)Application.Current!.Resources["TextColor"],
        });
    }

    //Read the main Texts for Speech
    public async void TextToSpeechElapsed(string textToRead)
    {
        try
        {
            // Speech errors are swallowed, so callers cannot tell whether anything was spoken.
            await TextToSpeech.SpeakAsync(textToRead, new SpeechOptions());
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Expects H:M:S with at least three parts and speaks only the non-zero parts. For example,
    /// '01:05:00' gives CurrentWorked followed by '01 ' plus Hours, then '05 ' plus Minutes, with
    /// no separator between the parts. All zeros give CurrentWorked plus ':0', and empty input
    /// returns an empty string.
    /// </summary>
    private string TranscriptionElapseTime(string elapsetime)
    {
        string readElapse = "";
        if (!string.IsNullOrEmpty(elapsetime))
        {
            string[] elements = elapsetime.Split(':');
            if (elements != null && elements.Any())
            {
                string h = elements[0] != null && !string.IsNullOrEmpty(elements[0]) ? elements[0] : "0";
                string m = elements[1] != null && !string.IsNullOrEmpty(elements[1]) ? elements[1] : "0";
                string s = elements[2] != null && !string.IsNullOrEmpty(elements[2]) ? elements[2] : "0";
                readElapse = int.Parse(h) > 0 ? h + " " + AppResources.Hours : "";
                readElapse = int.Parse(m) > 0 ? readElapse + m + " " + AppResources.Minutes : readElapse;
                readElapse = int.Parse(s) > 0 ? readElapse + s + " " + AppResources.Seconds : readElapse;
                readElapse = AppResources.CurrentWorked + (string.IsNullOrEmpty(readElapse) ? ":0" : readElapse);
            }
        }
        return readElapse;
    }

    public void SetCameraMode(bool isFrontCamera)
    {
        IsFrontCamera = isFrontCamera;
    }

    public void SetSpeechMode(bool isSpeech)
    {
        IsSpeech = isSpeech;
    }

    /// <summary>
    /// Schedules a local reminder mins minutes from now under id, so PauseJornadaAsync can cancel
    /// it on resume. Uses _notification, which is only resolved on iOS.
    /// </summary>
    public void CreatePauseNotification(int id, int mins)
    {
        _notification.SendNotification(
            id,
            AppResources.WorkdayPaused,
           AppResources.dontForgetStart,
            DateTime.Now.AddMinutes(mins));
    }

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    Command? toggleThemeCommand;
    public ICommand ToggleThemeCommand =>
        toggleThemeCommand ?? (toggleThemeCommand = new Command(ToggleTheme));

    void ToggleTheme()
    {
    }
}
