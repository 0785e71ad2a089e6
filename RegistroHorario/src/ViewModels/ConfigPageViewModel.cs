/*
 * Backs the settings page. It reads stored values from AppSettings into bindable switches and a
 * camera choice, and writes them back when the matching command runs. On iOS it resolves an ISiri
 * service from the app's service container and uses it to add voice shortcuts for four intent
 * types, list existing shortcuts and set the voice switch. SetShortcutButtons takes a text of
 * registered activities from its caller and enables each shortcut button only when that shortcut's
 * name is absent from the text. Changing the camera selection stores it and broadcasts the choice
 * to subscribers.
 */
using System.Windows.Input;
using System.Collections.Generic;
using RegistroHorario.Resx;
using Microsoft.Maui.Controls;
using RegistroHorario.Helpers;
using Microsoft.Maui.Devices;
using RegistroHorario.Conexion;
using RegistroHorario.Responses;
using RegistroHorario.Models;
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace RegistroHorario.ViewModels
{
	public class ConfigPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Weakly held, so the getter returns null once the navigation object is collected or after
        /// null was assigned.
        /// </summary>
        WeakReference<INavigation> weak;
        public INavigation Navigation
        {
            get
            {
                INavigation result;

                if (weak != null && weak.TryGetTarget(out result))
                    return result;
                else
                    return null;
            }
            set
            {
                if (value != null)
                    weak = new WeakReference<INavigation>(value);
                else
                    weak = null;

            }
        }

        readonly WeakReference<INavigation> NavigationDelegate;

        public IList<Mode> Modes { get; set; }
        /// <summary>
        /// Assigned only on iOS and otherwise stays null. This is why ViewShortCuts uses ?.,
        /// AddShortCut checks the platform, and SetVoiceSwitch runs only from the iOS branch of
        /// SetOptions.
        /// </summary>
        public ISiri siriService;

        public ICommand SaveCommand
        {
            get;
            private set;
        }

        public ICommand StartVoiceCommand
        {
            get;
            private set;
        }

        public ICommand PauseVoiceCommand
        {
            get;
            private set;
        }

        public ICommand ContinueVoiceCommand
        {
            get;
            private set;
        }

        public ICommand StopVoiceCommand
        {
            get;
            private set;
        }

        public ICommand CameraSelectedCommand
        {
            get;
            private set;
        }
        public ICommand CameraSelectedCommand1
        {
            get;
            private set;
        }

        public ICommand ViewShortcutsCommand
        {
            get;
            private set;
        }

        public ICommand SpeechCommand
        {
            get;
            private set;
        }


        public ICommand GotoLoginOfficeCommand
        {
            get;
            private set;
        }

        public ICommand ConfirmCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The switch and enable flags below follow one pattern: a private backing property and a
        /// public setter that raises PropertyChanged only when the value changes.
        /// </summary>
        private bool _confirmSwitchToggled { get; set; }
        public bool ConfirmSwitchToggled
        {
            get
            {
                return _confirmSwitchToggled;
            }
            set
            {
                if (_confirmSwitchToggled != value)
                {
                    _confirmSwitchToggled = value;
                    OnPropertyChanged("ConfirmSwitchToggled");
                }
            }
        }

        private bool _speechSelected { get; set; }
        public bool SpeechSelected
        {
            get
            {
                return _speechSelected;
            }
            set
            {
                if (_speechSelected != value)
                {
                    _speechSelected = value;
                    OnPropertyChanged("SpeechSelected");
                }
            }
        }

        private bool _voiceSwitchToggled { get; set; }
        public bool VoiceSwitchToggled
        {
            get
            {
                return _voiceSwitchToggled;
            }
            set
            {
                if (_voiceSwitchToggled != value)
                {
                    _voiceSwitchToggled = value;
                    OnPropertyChanged("VoiceSwitchToggled");
                }
            }
        }

        private bool _voiceSwitchEnabled { get; set; }
        public bool VoiceSwitchEnabled
        {
            get
            {
                return _voiceSwitchEnabled;
            }
            set
            {
                if (_voiceSwitchEnabled != value)
                {
                    _voiceSwitchEnabled = value;
                    OnPropertyChanged("VoiceSwitchEnabled");
                }
            }
        }

        private bool _startEnabled { get; set; }
        public bool StartEnabled
        {
            get
            {
                return _startEnabled;
            }
            set
            {
                if (_startEnabled != value)
                {
                    _startEnabled = value;
                    OnPropertyChanged("StartEnabled");
                }
            }
        }

        private bool _stopEnabled { get; set; }
        public bool StopEnabled
        {
            get
            {
                return _stopEnabled;
            }
            set
            {
                if (_stopEnabled != value)
                {
                    _stopEnabled = value;
                    OnPropertyChanged("StopEnabled");
                }
            }
        }
        private bool _pauseEnabled { get; set; }
        public bool PauseEnabled
        {
            get
            {
                return _pauseEnabled;
            }
            set
            {
                if (_pauseEnabled != value)
                {
                    _pauseEnabled = value;
                    OnPropertyChanged("PauseEnabled");
                }
            }
        }
        private bool _continueEnabled { get; set; }
        public bool ContinueEnabled
        {
            get
            {
                return _continueEnabled;
            }
            set
            {
                if (_continueEnabled != value)
                {
                    _continueEnabled = value;
                    OnPropertyChanged("ContinueEnabled");
                }
            }
        }

        /// <summary>
        /// Set by UpdateCamera together with AppSettings.IsFrontCamera.
        /// </summary>
        private bool _isfrontCamera;
        public bool IsFrontCamera
        {
            get
            {
                return _isfrontCamera;
            }
            set
            {
                if (_isfrontCamera != value)
                {
                    _isfrontCamera = value;
                    OnPropertyChanged("IsFrontCamera");
                }
            }
        }

        private bool _isBackCamera;
        public bool IsBackCamera
        {
            get
            {
                return _isBackCamera;
            }
            set
            {
                
                if (_isBackCamera != value)
                {
                    _isBackCamera = value;
                    OnPropertyChanged("IsBackCamera");
                }
            }
        }

        /// <summary>
        /// A change calls UpdateCamera before notifying, so the setting is stored and broadcast for
        /// every new value, including the one set by SetCamera during construction. Setting the
        /// same string again does nothing.
        /// </summary>
        private string _selectionCamera;
        public string SelectionCamera
        {
            get
            {
                return _selectionCamera;
            }
            set
            {
                if (_selectionCamera != value)
                {
                    _selectionCamera = value;
                    UpdateCamera(_selectionCamera);
                    OnPropertyChanged("SelectionCamera");
                }
            }
        }


        /// <summary>
        /// The Siri service must be resolved before SetOptions, because SetVoiceSwitch calls it on
        /// iOS. GetRequiredService throws if ISiri is not registered.
        /// </summary>
        public ConfigPageViewModel()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS) { 
                siriService = App.Services.GetRequiredService<ISiri>();
            }

            SetOptions();

            // Each voice command passes its IntentType as an int to AddShortCut, which acts only
            // on iOS.
            StartVoiceCommand = new Command(() =>
            {
                AddShortCut((int)IntentType.PLAY_SHORTCUT);
            });

            PauseVoiceCommand = new Command(() =>
            {
                AddShortCut((int)IntentType.PAUSE_SHORTCUT);
            });

            ContinueVoiceCommand = new Command(() =>
            {
                AddShortCut((int)IntentType.CONTINUE_SHORTCUT);
            });

            StopVoiceCommand = new Command(() =>
            {
                AddShortCut((int)IntentType.STOP_SHORTCUT);
            });

            ViewShortcutsCommand = new Command(() =>
            {
                ViewShortCuts();
            });

            // Switch changes are not stored on their own. SpeechCommand and ConfirmCommand copy
            // the current switch value into AppSettings when they run.
            SpeechCommand = new Command(() =>
            {
                SpeechAction();
            });

            GotoLoginOfficeCommand = new Command(() =>
            {
                GoToLogin();
            });


            ConfirmCommand = new Command(() =>
            {
                ConfirmAlertVisible();
            });

        }


        bool StartButtonUsed { get; set; }
        bool PauseButtonUsed { get; set; }
        bool ContinueButtonUsed { get; set; }
        bool StopButtonUsed { get; set; }

        /// <summary>
        /// Replaces the whole main page with a new NavigationPage around LoginOfficePage, so the
        /// current navigation stack is discarded rather than pushed onto.
        /// </summary>
        private void GoToLogin()
        {
            Application.Current.MainPage = new NavigationPage(new LoginOfficePage(null));
        }

        private void ConfirmAlertVisible()
        {
            AppSettings.DisableConfirm = ConfirmSwitchToggled;
        }

        /// <summary>
        /// The voice and confirm switches are loaded only on iOS. Camera and speech settings are
        /// loaded on every platform.
        /// </summary>
        private void SetOptions()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                SetVoiceSwitch();
                SetConfirmSwitch();
            }

            SetCamera();
            SetConfirmSpeechSwitch();
        }

        /// <summary>
        /// Maps the stored flag to the localized label. Through the SelectionCamera setter this
        /// also writes the flag back and sends SetCameraMode.
        /// </summary>
        private void SetCamera()
        {
            SelectionCamera = AppSettings.IsFrontCamera ? AppResources.Front : AppResources.Back;
        }

        /// <summary>
        /// Any string other than the localized Front label selects the back camera. The chained
        /// assignment updates both the property and the stored setting, and subscribers then
        /// receive the new flag.
        /// </summary>
        private void UpdateCamera(string camera)
        {
            AppSettings.IsFrontCamera = IsFrontCamera = camera == AppResources.Front;
            MessagingCenter.Send(this, "SetCameraMode", IsFrontCamera);
        }

        private void SpeechAction()
        {
            AppSettings.ReadUser = SpeechSelected;
        }

        private void  SetConfirmSwitch()
        {
            ConfirmSwitchToggled = AppSettings.DisableConfirm;
        }

        private void SetConfirmSpeechSwitch()
        {
            SpeechSelected = AppSettings.ReadUser;
        }
        

        /// <summary>
        /// In office mode the voice switch is forced off and disabled. Otherwise it is on when the
        /// Siri service reports at least one shortcut and stays enabled.
        /// </summary>
        private void SetVoiceSwitch()
        {
            if (AppSettings.IsModeOffice)
            {
                VoiceSwitchToggled = false;
                VoiceSwitchEnabled = false;
            }
            else 
            {
                VoiceSwitchToggled = siriService.GetShortcuts().Any();
                VoiceSwitchEnabled = true;           
            }
        }

       

        /// <summary>
        /// Builds a new list on each call with three fixed modes keyed 1 to 3.
        /// </summary>
        public List<Mode> GetModes()
        {
            return new List<Mode>()
            {
                new Mode(){Key=1,Value="Clásico"},
                new Mode(){Key=2,Value="Moderno"},
                new Mode(){Key=3,Value="Cube"}
            };
        }

        /// <summary>
        /// Negative types and non-iOS platforms are ignored, so siriService is used only where it
        /// was resolved.
        /// </summary>
        void AddShortCut(int shortcutType)
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS && shortcutType >= 0)
            {
                siriService.AddToSiri(shortcutType);
            }
        }

        /// <summary>
        /// The action sheet only lists the existing shortcut names. Whichever one the user picks is
        /// ignored. Without the Siri service (outside iOS) there are no shortcuts.
        /// </summary>
        async void ViewShortCuts()
        {
            var shortcuts = siriService?.GetShortcuts() ?? new List<string>();

            if (shortcuts.Count > 0)
            {
                // With null as the destruction button, the sheet shows the shortcut names and a
                // cancel button; the returned choice is discarded.
                await Application.Current.MainPage.DisplayActionSheet(
                AppResources.Shortcuts,
                AppResources.Cancel,
                null,
                shortcuts.ToArray());
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.NoShortcuts, AppResources.Acept);
            }
        }

        /// <summary>
        /// activities must not be null, because Contains runs on it inside the dispatched action.
        /// The match is a substring test. For example, a text containing only the play shortcut's
        /// name disables Start and enables Pause, Continue and Stop. The updates run on the main
        /// thread because the flags are bound to the UI.
        /// </summary>
        public void SetShortcutButtons(string activities)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                if (!activities.Contains(AppSettings.PlayShortcutSiri))
                {
                    StartEnabled = true;
                }
                else
                {
                    StartEnabled = false;
                }

                if (!activities.Contains(AppSettings.PauseShortcutSiri))
                {
                    PauseEnabled = true;
                }
                else
                {
                    PauseEnabled = false;
                }

                if (!activities.Contains(AppSettings.ContinueShortcutSiri))
                {
                    ContinueEnabled = true;
                }
                else
                {
                    ContinueEnabled = false;
                }

                if (!activities.Contains(AppSettings.StopShortcutSiri))
                {
                    StopEnabled = true;
                }
                else
                {
                    StopEnabled = false;
                }
            });
        }
    }

    /// <summary>
    /// Key/value pair used for the entries built by GetModes.
    /// </summary>
    public class Mode
    {
        public int Key { get; set; }
        public string Value { get; set; }
    }
}
