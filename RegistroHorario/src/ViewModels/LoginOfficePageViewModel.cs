/*
 * Runs an office-mode login screen. The user types a six-digit code one digit per entry box, and
 * there is a second, restricted route to a configuration page. Each non-empty digit, whether it
 * comes from an entry property or from AddPasswordCommand, is added to Serial, and the view is
 * asked to move focus on; Reset clears the boxes, the code and the digit counter. LoginAsync runs
 * on a worker thread. It refreshes user data through the server, matches the code against the
 * locally stored users, saves the matched user to preferences and replaces the main page.
 * GoToConfig checks a prompted user and password with the server before opening the configuration
 * page. The canLogin and canConfig flags gate the two commands, and UI changes made from
 * background work are queued on the main thread.
 */
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Input;
using Newtonsoft.Json;
using Plugin.Maui.Audio;
using RegistroHorario.Data;
using RegistroHorario.Models;
using RegistroHorario.Resx;
using RegistroHorario.Views;


namespace RegistroHorario.ViewModels
{

    public class LoginOfficePageViewModel : BaseViewModel
    {

        public static MainPageViewModel viewModel;
        readonly IAudioManager audioManager;
        
        private bool isBusy;




        /// <summary>
        /// C1 to C7 start at 0 through 6, and Reset restores exactly these values; this class only
        /// exposes them to the binding.
        /// </summary>
        private int c1 = 0;
        private int c2 = 1;
        private int c3 = 2;
        private int c4 = 3;
        private int c5 = 4;
        private int c6 = 5;
        private int c7 = 6;

        private bool _isEnable1 = true;
        private bool _isPassword = true;


        /// <summary>
        /// Text of the six code boxes. Each setter passes its new value to OnTextChanged, so a
        /// digit typed into any box is added to Serial.
        /// </summary>
        private string _tPass1;
        private string _tPass2;
        private string _tPass3;
        private string _tPass4;
        private string _tPass5;
        private string _tPass6;

        /// <summary>
        /// The constructor sets all five flags to false.
        /// </summary>
        private bool _isEntry2Enabled;
        private bool _isEntry3Enabled;
        private bool _isEntry4Enabled;
        private bool _isEntry5Enabled;
        private bool _isEntry6Enabled;


        /// <summary>
        /// True only while OnTextChanged is running AddBoxes. During that time the tPass1 and
        /// tPass2 setters drop any assignment.
        /// </summary>
        private bool _isUpdating = false;







        /// <summary>
        /// Read by the CanExecute delegates of LoginCommand and ConfigCommand. Change them only
        /// through CanLoginChange and CanGoToConfigChange, which also make bound controls query the
        /// commands again.
        /// </summary>
        private bool canLogin = true;
        private bool canConfig = true;





        private string empresa;
        /// <summary>
        /// The code built up digit by digit in AddBoxes; LoginAsync trims it and looks it up with
        /// GetUserBySerial.
        /// </summary>
        private string serial;
        private string pin;
        private Profile perfil;
        /// <summary>
        /// Holds the Navigation setter's value weakly, so this view model does not keep the
        /// navigation object alive.
        /// </summary>
        private WeakReference<Microsoft.Maui.Controls.INavigation> weak;

        public static IServiceProvider Services { get; private set; }




		public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }

        public int C1
        {
            get => c1;
            set { c1 = value; OnPropertyChanged(nameof(C1)); }
        }
        public int C2
        {
            get => c2;
            set { c2 = value; OnPropertyChanged(nameof(C2)); }
        }
        public int C3
        {
            get => c3;
            set { c3 = value; OnPropertyChanged(nameof(C3)); }
        }
        public int C4
        {
            get => c4;
            set { c4 = value; OnPropertyChanged(nameof(C4)); }
        }
        public int C5
        {
            get => c5;
            set { c5 = value; OnPropertyChanged(nameof(C5)); }
        }
        public int C6
        {
            get => c6;
            set { c6 = value; OnPropertyChanged(nameof(C6)); }
        }
        public int C7
        {
            get => c7;
            set { c7 = value; OnPropertyChanged(nameof(C7)); }
        }





        public bool IsEnable1
        {
            get => _isEnable1;
            set
            {
                _isEnable1 = value;
                OnPropertyChanged(nameof(IsEnable1));
            }
        }

        public bool IsPassword
        {
            get => _isPassword;
            set
            {
                _isPassword = value;
                OnPropertyChanged(nameof(IsPassword));
            }
        }




        /// <summary>
        /// Ignored while _isUpdating is set. Otherwise the text is stored and announced, then
        /// counted by AddBoxes if it is not empty.
        /// </summary>
        public string tPass1
        {
            get => _tPass1;
            set
            {
                if (_isUpdating) return; 
                _tPass1 = value;
                OnPropertyChanged(nameof(tPass1));
                OnTextChanged(_tPass1);
            }
        }

        public string tPass2
        {
            get => _tPass2;
            set
            {
                if (_isUpdating) return; 
                _tPass2 = value;
                OnPropertyChanged(nameof(tPass2));
                OnTextChanged(_tPass2);
            }
        }

        /// <summary>
        /// Unlike the first two boxes, tPass3 to tPass6 have no _isUpdating check, so every
        /// assignment is stored and passed on.
        /// </summary>
        public string tPass3
        {
            get => _tPass3;
            set
            {
                _tPass3 = value;
                OnPropertyChanged(nameof(tPass3));
                OnTextChanged(_tPass3);
            }
        }

        public string tPass4
        {
            get => _tPass4;
            set
            {
                _tPass4 = value;
                OnPropertyChanged(nameof(tPass4));
                OnTextChanged(_tPass4);
            }
        }

        public string tPass5
        {
            get => _tPass5;
            set
            {
                _tPass5 = value;
                OnPropertyChanged(nameof(tPass5));
                OnTextChanged(_tPass5);
            }
        }

        public string tPass6
        {
            get => _tPass6;
            set
            {
                _tPass6 = value;
                OnPropertyChanged(nameof(tPass6));
                OnTextChanged(_tPass6);
            }
        }

        public bool IsEntry2Enabled
        {
            get => _isEntry2Enabled;
            set
            {
                _isEntry2Enabled = value;
                OnPropertyChanged(nameof(IsEntry2Enabled));
            }
        }

        public bool IsEntry3Enabled
        {
            get => _isEntry3Enabled;
            set
            {
                _isEntry3Enabled = value;
                OnPropertyChanged(nameof(IsEntry3Enabled));
            }
        }

        public bool IsEntry4Enabled
        {
            get => _isEntry4Enabled;
            set
            {
                _isEntry4Enabled = value;
                OnPropertyChanged(nameof(IsEntry4Enabled));
            }
        }

        public bool IsEntry5Enabled
        {
            get => _isEntry5Enabled;
            set
            {
                _isEntry5Enabled = value;
                OnPropertyChanged(nameof(IsEntry5Enabled));
            }
        }

        public bool IsEntry6Enabled
        {
            get => _isEntry6Enabled;
            set
            {
                _isEntry6Enabled = value;
                OnPropertyChanged(nameof(IsEntry6Enabled));
            }
        }



        public string Empresa
        {
            get => empresa;
            set
            {
                empresa = value;
                OnPropertyChanged(nameof(Empresa));


            }
        }

        public string Serial
        {
            get => serial;
            set
            {
                serial = value;
                OnPropertyChanged(nameof(Serial));


            }
        }

        public string Pin
        {
            get => pin;
            set
            {
                pin = value;
                OnPropertyChanged(nameof(Pin));


            }
        }

        public Profile Perfil
        {
            get => perfil;
            set
            {
                perfil = value;
                OnPropertyChanged(nameof(Perfil));
            }
        }

        /// <summary>
        /// Returns null when nothing was set, when null was assigned, or when the referenced object
        /// has been collected.
        /// </summary>
        public Microsoft.Maui.Controls.INavigation Navigation { 
            get
        {
                if (weak != null && weak.TryGetTarget(out var value))
                    return value;

            return null;
            }
            set
        {
            if(value != null)
            weak = new WeakReference<Microsoft.Maui.Controls.INavigation>(value);
                else weak = null;
        } }



        public ICommand LoginCommand { get; private set; }

        public ICommand AddPasswordCommand { get; set; }
        public ICommand ResetPasswordCommand { get; set; }
        public ICommand ConfigCommand { get; set; }

        public List<Microsoft.Maui.Media.Locale> list { get; set; }

        public int contadorpass;

        private readonly WeakReference<Microsoft.Maui.Controls.INavigation> NavigationDelegate;

        /// <summary>
        /// The profile is optional; when it is null, LoginAsync sends company id 0 to
        /// UpdateUserLoginOffice.
        /// </summary>
        public LoginOfficePageViewModel(Microsoft.Maui.Controls.INavigation navigation, Profile profile = null)
        {
            NavigationDelegate = new WeakReference<Microsoft.Maui.Controls.INavigation>(navigation);


            // Task.Run puts LoginAsync on the thread pool, which is why its UI changes go through
            // MainThread. The button is enabled only while canLogin is true.
            LoginCommand = new Command(async () => await Task.Run(LoginAsync), () => canLogin);

            // The command parameter goes straight to AddBoxes; a null, non-string or empty
            // parameter adds nothing.
            AddPasswordCommand = new Command(AddBoxes);

            ResetPasswordCommand = new Command(() =>
            {
                Reset();
              
            });




            // GoToConfig is async void, so the command returns at once and GoToConfig handles its
            // own errors.
            ConfigCommand = new Command(async () =>
            {
                GoToConfig();
            }, 
                    () => canConfig);



            Perfil = profile;




            IsEntry2Enabled = false;
            IsEntry3Enabled = false;
            IsEntry4Enabled = false;
            IsEntry5Enabled = false;
            IsEntry6Enabled = false;


        }






        /// <summary>
        /// Raises _isUpdating around AddBoxes, so while the new digit is being counted the first
        /// two boxes cannot be assigned again.
        /// </summary>
        private void OnTextChanged(string newText)
        {
            _isUpdating = true;

            AddBoxes(newText);

            _isUpdating = false;
        }



        /// <summary>
        /// A cancelled or empty prompt at either step ends the method quietly, before the command
        /// is disabled or the busy flag is set.
        /// </summary>
        private async void GoToConfig()
        {
            try
            {


                var usuario = await Application.Current.MainPage.DisplayPromptAsync(AppResources.RestrictedAccess, "Paso 1 de 2", AppResources.Acept, AppResources.Cancel, AppResources.User, -1, null, "");

                if (!string.IsNullOrEmpty(usuario))
                {
                    var pwd = await Application.Current.MainPage.DisplayPromptAsync(AppResources.RestrictedAccess, "Paso 2 de 2", AppResources.Acept, AppResources.Cancel, AppResources.Password, -1, null, "");

                    if (!string.IsNullOrEmpty(usuario) && !string.IsNullOrEmpty(pwd))
                    {
                        // Queued on the main thread because this method may resume on another
                        // thread after the prompts.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            CanGoToConfigChange(false);
                            IsBusy = true;

                            
                        });



                        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                        {

                            // The prompted credentials are checked by the server. If it returns
                            // false, an alert asks the user to check the credentials.
                            var ok = await Conexion.Conexion.SyncOfficeMode(usuario, pwd);


                            if (ok)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    CanGoToConfigChange(true);
                                    IsBusy = false;
                                });

                                // Replacing MainPage discards the login page and its navigation
                                // stack.
                                Application.Current.MainPage = new Microsoft.Maui.Controls.NavigationPage(new ConfigPage());
                            }
                            else
                                await Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.CheckCredentials, AppResources.Acept);

                        }
                        else
                        {
                           await Application.Current.MainPage.DisplayAlert("Error", AppResources.NoNetworkAvailable, AppResources.Cancel);
                        }

                        // After a refused check or without network the config command comes back.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            CanGoToConfigChange(true);
                            IsBusy = false;
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // The command and busy flag are restored here directly, not through MainThread.
                CanGoToConfigChange(true); 
                IsBusy = false;

                // Only an exception whose message equals the CheckCredentials text gets the
                // AccessDenied title and that same message. Any other message, empty ones
                // included, gets Configuration and ActionNotAvailable.
                var msg = ex != null && !string.IsNullOrEmpty(ex.Message) && ex.Message == AppResources.CheckCredentials ? AppResources.CheckCredentials : AppResources.ActionNotAvailable;
                var title = ex != null && !string.IsNullOrEmpty(ex.Message) && ex.Message == AppResources.CheckCredentials ? AppResources.AccessDenied : AppResources.Configuration;

                await Application.Current.MainPage.DisplayAlert(title, msg, AppResources.Acept);
            }
		}






        /// <summary>
        /// Clears the entered code and returns the page to its first-digit state, then asks the
        /// view to focus the first box.
        /// </summary>
        private void Reset()
        {
            // The chained assignment runs right to left: Serial is cleared first, then tPass6 down
            // to tPass1. Each empty value reaches AddBoxes, which does not count empty text.
            tPass1 = tPass2 = tPass3 = tPass4 = tPass5 = tPass6 = Serial = "";

            C1 = 0;
            C2 = 1;
            C3 = 2;
            C4 = 3;
            C5 = 4;
            C6 = 5;
            C7 = 6;

            // With the counter at zero, the next digit typed becomes digit 1 again.
            contadorpass = 0;

            IsEnable1 = IsPassword = true;

            FocusEntry1Requested?.Invoke();
        }

        /// <summary>
        /// Loads the embedded beep.wav from the assembly that holds App and plays it with a player
        /// from audioManager.
        /// </summary>
        public void Play()
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;

            var stream = assembly.GetManifestResourceStream("RegistroHorario.Helpers.beep.wav"); ;
            var Player = audioManager.CreatePlayer(stream);
            Player.Play();
        }

        /// <summary>
        /// FocusNextEntryRequested passes the name of the box that was just filled, and the view
        /// decides where focus goes. FocusEntry1Requested is raised only by Reset.
        /// </summary>
        public event Action<string> FocusNextEntryRequested;
        public event Action FocusEntry1Requested;



        /// <summary>
        /// Traced from Serial "" and contadorpass 0: "4" sets the counter to 1, Serial to "4" and
        /// raises "Entry1"; a sixth digit raises "Entry6". A seventh non-empty value raises the
        /// counter to 7 but matches no case, so Serial stays six digits long and the counter keeps
        /// rising until Reset.
        /// </summary>
        private void AddBoxes(object arg)
        {

            if (arg != null)
            {

                var args = arg as string;
                if (args != null)
                {
                    if(!string.IsNullOrEmpty(args))
                    {
                        contadorpass += 1;

                        switch (contadorpass)
                        {

                            case 1:
                                Serial += args;
                            FocusNextEntryRequested?.Invoke("Entry1");

                            break;

                            case 2:
                                Serial += args;
                            FocusNextEntryRequested?.Invoke("Entry2");

                            break;

                            case 3:
                                Serial += args;
                            FocusNextEntryRequested?.Invoke("Entry3");

                            break;

                            case 4:
                                Serial += args;
                            FocusNextEntryRequested?.Invoke("Entry4");

                            break;

                            case 5:
                                Serial += args;
                            FocusNextEntryRequested?.Invoke("Entry5");

                            break;

                            case 6:
                                Serial += args;
                            FocusNextEntryRequested?.Invoke("Entry6");

                            break;

                        }

                    }


                }
            }
          
        }


        /// <summary>
        /// The cast assumes LoginCommand is a Command, which the constructor ensures;
        /// ChangeCanExecute makes the bound button read canLogin again.
        /// </summary>
        private void CanLoginChange(bool value)
        {
            canLogin = value;

            ((Command)LoginCommand).ChangeCanExecute();
        }

        private void CanGoToConfigChange(bool value)
        {
            canConfig = value;

            ((Command)ConfigCommand).ChangeCanExecute();
        }





		/// <summary>
		/// The login command stays enabled until InitLoginOffice finishes, because disabling it
		/// happens only after that await.
		/// </summary>
		private async Task LoginAsync()
		{

            await Conexion.Conexion.InitLoginOffice();

            MainThread.BeginInvokeOnMainThread(() => {

                CanLoginChange(false);


                IsBusy = true;


                // Tells any subscriber to the "validateForm" message that a login attempt has
                // started.
                MessagingCenter.Send(this, "validateForm");

            });


            // An empty or blank code re-enables the command and stops before any user data is
            // read.
            if (string.IsNullOrWhiteSpace(Serial))
            {
                MainThread.BeginInvokeOnMainThread(() => {

                    CanLoginChange(true);

                    IsBusy = false;

                });

                return;

            }

            try
            {

                // This first lookup uses the untrimmed Serial. If it finds nothing, oUser is null
                // and is passed on unchanged.
                var oUsers = await DBManager.Shared.GetUsersAsync();


                var oUser = GetUserBySerial(oUsers, Serial);

                if(Perfil != null)
                {
                    await Conexion.Conexion.UpdateUserLoginOffice(oUser, Perfil.EmpresaId); 
                }
                else
                {
                    await Conexion.Conexion.UpdateUserLoginOffice(oUser, 0); 

                }
                // The users are read again, so the lookup below sees the list as it stands after
                // the update call.
                var users = await DBManager.Shared.GetUsersAsync();


                if (users != null)
                {
                    if (users.Any())
                    {

                        // Surrounding spaces are removed before the lookup that decides the login.
                        Serial = Serial.Trim();


                        var user = GetUserBySerial(users, Serial);

                        if (user != null)
                        {
                            Console.WriteLine("hola estoy en loginOffice");
                            Console.WriteLine(user.State);

                            // Blocks the worker thread for five seconds, not the UI thread.
                            Thread.Sleep(5000);


                            var state = await DBManager.Shared.GetCurrentLogProfileAsync(user.State, user.IdUsuario);


                            // A null or empty user name is stored as an empty string.
                            AppSettings.Usuario = string.IsNullOrEmpty(user.Nombre) ? "" : user.Nombre;


                            // The current state goes into the "AppState" shared preferences
                            // container, and the whole user goes into the default container, both
                            // as JSON.
                            Preferences.Set("CurrentState", JsonConvert.SerializeObject(user.CurrentState) , "AppState");
                            Preferences.Set("Profile", JsonConvert.SerializeObject(user));



							MainThread.BeginInvokeOnMainThread(() => {
								if (list != null)
								{
									if (list.Any())
									{

										foreach (var item in list)
										{
										}
									}
								}



								// On success canLogin is not restored, because the login page is
								// replaced here.
								Application.Current.MainPage = new Microsoft.Maui.Controls.NavigationPage(new MainPage());

							});

						}
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                CanLoginChange(true);

                                IsBusy = false;

                                // DisplayAlert returns a task, so the null check passes and Reset
                                // runs as soon as the alert is shown, without waiting for it to
                                // close.
                                if (Application.Current.MainPage.DisplayAlert(AppResources.Atencion, AppResources.WrongCode, AppResources.Acept) != null)
                                {
                                    Reset();
                                }
                            });

                            // The wrong-code message is also spoken, from the worker thread, while
                            // the alert is showing.
                            await Microsoft.Maui.Media.TextToSpeech.SpeakAsync(AppResources.WrongCode, new Microsoft.Maui.Media.SpeechOptions() { }, cancelToken: default);
                        }
                    }
                    else
                    {
                        // No users to look the code up in: the code is refused as an unknown one.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            CanLoginChange(true);
                            IsBusy = false;
                            Application.Current.MainPage.DisplayAlert(AppResources.Atencion, AppResources.WrongCode, AppResources.Acept);
                            Reset();
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                // Trata de determinar el tipo de excepción para mostrar un mensaje adecuado al usuario
                if (ex.Message.Contains("Unable to resolve host") ||
                    ex.Message.Contains("The Internet connection appears to be offline") ||
                    ex.Message.Contains("An error occurred while sending the request"))
                {
                    // Problemas de red/conexión
                    ShowConnectionError();
                }
                else if(ex.Message.Contains("Compruebe sus credenciales"))
                {
                    // Triggered by a message containing "Compruebe sus credenciales"; it ends the
                    // session and returns to the main login page.
                    LogOutNewCredentials();
                }

                else
                {
                    // Any other error is shown, and the login comes back.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        CanLoginChange(true);
                        IsBusy = false;
                        Application.Current.MainPage.DisplayAlert(AppResources.Atencion, ex.Message, AppResources.Acept);
                    });
                }

                // Runs after every caught error, so the entered code is always cleared.
                Reset();
            }

        }
        /// <summary>
        /// Re-enables login and shows a connection alert, queued on the main thread.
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


        /// <summary>
        /// The serial.Length &gt; 2 test comes before the Substring calls, so a code shorter than
        /// three characters matches no user instead of throwing.
        /// </summary>
        private Models.User GetUserBySerial(List<Models.User> users, string serial)
        {
            // The first three digits of the code must equal the device id's digits from the fourth
            // onward, and the rest must equal the user id as text. Example: IdDevice 123456 gives
            // "456", so code "456789" matches IdUsuario 789. User ids are compared as text, so
            // "456007" never matches user 7. A device id below 100 has no digits from the fourth
            // on and matches no code. Returns null when nothing matches.
            return users.Where(p => p != null  && p.IdDevice > 0 && serial.Length > 2 && p.IdDevice.ToString().Length >= 3 && p.IdDevice.ToString().Substring(3) == serial.Substring(0, 3) && p.IdUsuario.ToString() == serial.Substring(3)).FirstOrDefault();
        }





        /// <summary>
        /// Ends the office session after a credentials error and sends the user to the main login
        /// page, resolved from App.Services.
        /// </summary>
        private void LogOutNewCredentials()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CanLoginChange(true);
                IsBusy = false;

                Application.Current.MainPage.DisplayAlert(AppResources.SessionClosed, AppResources.ConfigChangedContactAdmin, "OK");

                var loginViewModel = App.Services.GetRequiredService<LoginPageViewModel>();
                Application.Current.MainPage = new Microsoft.Maui.Controls.NavigationPage(new LoginPage(loginViewModel));

            });



            // These two calls run at once on the calling thread, so they may finish before the
            // queued page change above.
            AppSettings.ResetAppSettings();

            Microsoft.Maui.Storage.SecureStorage.Remove("authInfo");
        }

    }
}
