/*
 * Picks the first page from stored settings, starts analytics and crash reporting, and connects
 * background jobs, office login and push notifications when the app starts. The constructor stores
 * the service provider in the static Services property; OnStart, the app-link handler and the
 * logout path resolve pages and view models from it. OnStart sets the job manager field, which
 * RunSyncJob and RunScheduleNotificationsJob need, so those two methods rely on OnStart having run
 * first. Push events from the Firebase plugin all go through ProcessNotification. It turns a
 * well-formed payload into a FirebaseNotification and publishes it through MessagingCenter under
 * "SavePushMessage".
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Plugin.FirebasePushNotifications;
using RegistroHorario.Helpers;
using RegistroHorario.Jobs;
using RegistroHorario.Models.Sync;
using RegistroHorario.Resx;
using Shiny.Jobs;
using SQLitePCL;
using System.Collections.Generic;
using System.Threading.Tasks;
using RegistroHorario.Conexion;
using RegistroHorario.ViewModels;
using RegistroHorario.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using ContentPage = Microsoft.Maui.Controls.ContentPage;
using System;
using Microsoft.Maui.Controls;

namespace RegistroHorario
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned only in OnStart. ScheduleJobs receives it there, and RunSyncJob and
        /// RunScheduleNotificationsJob call it directly.
        /// </summary>
        IJobManager manager;
        INavigationService _navigationService;
        object inReceived = new object();
        object inOpened = new object();
        /// <summary>
        /// Static, so code outside the constructor can resolve services. It is set once per App
        /// construction, before anything else uses it.
        /// </summary>
        public static IServiceProvider Services { get; private set; }
        public App(IServiceProvider serviceProvider)
        {
            InitializeComponent();

            Services = serviceProvider;

            // GetRequiredService throws if the service is not registered, so the navigation
            // service must be in the container.
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();

            // The culture is applied only on iOS and Android. On other platforms AppResources
            // keeps its default culture.
            if (DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.Android)
            {
                //Inicializar lenguaje
                var locService = serviceProvider.GetService<ILocalize>();
                // GetService returns null when no ILocalize is registered, and in that case the
                // culture step is skipped.
                if (locService != null)
                {
                    var ci = locService.GetCurrentCultureInfo();
                    // Setting AppResources.Culture makes later resource lookups use the device
                    // culture. SetLocale then applies the same culture through the service.
                    AppResources.Culture = ci;
                    locService.SetLocale(ci);
                }
            }

            // Page choice: office mode opens LoginOfficePage. Otherwise an admin who receives
            // notifications gets NotificationsPage. Otherwise a non-empty Sesion opens
            // HistoryTabbedPage, and anyone else gets the login page.
            if (AppSettings.IsModeOffice == false)
            {
                // Both flags must be true. The early return skips the session check entirely.
                if (AppSettings.ReceiveNotification == true && AppSettings.IsAdmin == true)
                {
                    //Permitir recibir notificaciones

                    MainPage = new NotificationsPage();
                    
                    return;
                }

                // Resolved even when a session exists, although it becomes MainPage only when
                // Sesion is empty.
                var loginView = serviceProvider.GetRequiredService<LoginPage>();
                Page mainPage;
                // Any non-empty stored Sesion counts as a logged-in user.
                if (string.IsNullOrEmpty(AppSettings.Sesion) == false)
                {
                    mainPage = new HistoryTabbedPage();
                }
                else
                {

                    mainPage = loginView;
                }

                MainPage = mainPage;
            }
            else
            {
                MainPage = new LoginOfficePage();
            }

            
        }

        /// <summary>
        /// The order matters. Analytics starts first, then the job manager is resolved, and only
        /// after that can ScheduleJobs and the sync run use it.
        /// </summary>
        protected override void OnStart()
        {
            AppCenter.Start("ios={Your iOS App secret here};" +
                              "uwp={Your UWP App secret here};" +
                              "android={Your Android App secret here};",
                   typeof(Analytics), typeof(Crashes));

            // Sets the field that RunSyncJob and RunScheduleNotificationsJob dereference.
            manager = Services.GetRequiredService<IJobManager>();
            

            // On iOS this also initializes the bundled SQLitePCL provider before any database code
            // runs.
            if (Device.RuntimePlatform == Device.iOS)
            {
                CrossFirebasePushNotification.Current.RegisterForPushNotificationsAsync();

                Batteries_V2.Init();
            }

            // Jobs are registered and the background work is started only for a logged-in user.
            if (string.IsNullOrEmpty(AppSettings.Sesion) == false)
            {
                ScheduleJobs(manager);

                // Task.Run keeps auth renewal and the sync off the thread that calls OnStart.
                Task.Run(async () => {
                    Console.WriteLine("no hay sesion");
                    String action = "conectar";
                    // The job manager runs the renewal as a named task. The delegate returns early
                    // if cancellation was already requested, and it catches and logs any exception
                    // so a failed renewal does not surface from the task.
                    manager.RunTask(action, async cancelToken =>
                    {
                        try
                        {
                            if (cancelToken.IsCancellationRequested) return;
                            System.Console.WriteLine("conectar");

                            await Conexion.Conexion.RenewAuth<String>(action);
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message + "conectar");
                        }
                    });

                    // Runs the "SyncJob" that ScheduleJobs registered just above.
                    await RunSyncJob();

                });
            }

            // The office login runs in the background. Failures are sorted by the text of the
            // exception message.
            if (AppSettings.IsModeOffice)
            {
                Task.Run(async() => {
                    try
                    {
                        // Exception text decides what happens next: network-failure messages show
                        // an alert and stop, a message containing AppResources.CheckCredentials
                        // logs the user out, and any other exception is ignored.
                        await Conexion.Conexion.InitLoginOffice();
                        
                    }catch(Exception ex)
                    {
                        //No entra a la API por que no existe internet
                        if (ex.Message.Contains("Unable to resolve host") || ex.Message.Contains("The Internet connection appears to be offline") || ex.Message.Contains("An error occurred while sending the request"))
                        {
                            // Called from a background thread; ShowConnectionError moves the alert
                            // onto the main thread.
                            ShowConnectionError();
                            return;
                        }

                        //No entra por que el usuario o licencia han cambiado
                        if (ex.Message.Contains(AppResources.CheckCredentials))
                        {
                            LogOutNewCredentials();
                        }
                    }
                    
                });
                
            }

            // Push handlers are attached on every platform except tvOS and WinUI.
            if (Device.RuntimePlatform != Device.tvOS && Device.RuntimePlatform != Device.WinUI)
            {
                // These locals shadow the fields of the same name, and the handlers below capture
                // the locals. Each handler stores its notification's data as text, so the iOS check
                // in NotificationOpened skips only the notification that a Received event handled.
                object inReceived = new object();
                object inOpened = new object();

                // TOKEN REGISTRATION
                CrossFirebasePushNotification.Current.TokenRefreshed += (s, p) =>
                {
                    // Comprobando si se recibe notificaciones
                    SetTopics();
                };

                //INTERCEPCION DESDE SEGUNO PLANO
                CrossFirebasePushNotification.Current.NotificationReceived += (s, p) =>
                {
                    try
                    {
                        // Notificacion recibido en el dispositivo y estamos en segundo plano
                        inReceived = string.Join(",", p.Data);
                        // The joined data is stored before processing, so the iOS branch of
                        // NotificationOpened can compare against it even if processing throws.
                        ProcessNotification(p.Data, NotificationStatus.Received);
                    }
                    catch (Exception)
                    {
                    }
                };

                //INTERCEPCION DESDE APP
                // Notificacion abierta en el dispositivo
                CrossFirebasePushNotification.Current.NotificationOpened += (s, p) =>
                {
                    // Assigned before the try block, so the comparison always uses the current
                    // notification's data.
                    inOpened = string.Join(",", p.Data);

                    try
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // On iOS the notification is processed on open only when its data
                            // differs from the last Received one. This keeps a notification
                            // that was already handled on arrival from being saved a second time.
                            if (!Equals(inReceived, inOpened))
                            {
                                ProcessNotification(p.Data, NotificationStatus.Opened);
                            }
                        }
                        else if (Device.RuntimePlatform == Device.Android)
                        {
                            // Android only enters once
                            ProcessNotification(p.Data, NotificationStatus.Opened);
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                //INTERCEPCION CUANDO SE BORRA LA NOTIFICACION DESDE EL MENU DEL DISPOSITIVO
                CrossFirebasePushNotification.Current.NotificationDeleted += (s, p) =>
                {
                    try
                    {
                        // As in the other handlers, exceptions from ProcessNotification are
                        // swallowed, including a non-numeric user or company id.
                        ProcessNotification(p.Data, NotificationStatus.Deleted);
                    }
                    catch (Exception)
                    {
                    }
                };
            }
        }


        /// <summary>
        /// Runs on each token refresh. It subscribes only when notifications are enabled and a Pin
        /// is stored.
        /// </summary>
        private void SetTopics()
        {
            //Comprobar si el usuario tiene características de alertas
            if (AppSettings.ReceiveNotification == true && string.IsNullOrEmpty(AppSettings.Pin) == false)
            {
                Task.Run(async () =>
                {
                    // The topic joins company id and pin; for example, EmpresaId 7 and Pin "42"
                    // give "wta_7_42".
                    string topic = "wta_" + AppSettings.EmpresaId.ToString() + "_" + AppSettings.Pin;

                    CrossFirebasePushNotification.Current.SubscribeTopic(topic); //Suscribe al usuario a su grupo de empresa
                });
            }
        }

        /// <summary>
        /// Tells ProcessNotification which plugin event delivered the payload.
        /// </summary>
        private enum NotificationStatus
        {
            Received,
            Opened,
            Deleted
        }


        //We need to store info in App(Main App initialized), because the push notification can come in background and even if the app is closed
        private void ProcessNotification(IDictionary<string, object> Data, NotificationStatus status)
        {
            // The payload is published only when sAction equals NotificationCategory.New and both
            // bodyItem and titleItem are non-empty strings. Any other payload produces nothing.
            if (Data.ContainsKey("sAction"))
            {
                var origen = Data["sAction"] as string;
                if (origen != null && origen == NotificationCategory.New)
                {
                    if (Data.ContainsKey("bodyItem"))
                    {
                        var comentario = Data["bodyItem"] as string;
                        if (comentario != null)
                        {
                            if (Data.ContainsKey("titleItem"))
                            {
                                var titulo = Data["titleItem"] as string;
                                if (titulo != null)
                                {

                                    // Each optional field becomes "" when its key is missing, its
                                    // value is not a string, or the string is empty.
                                    var date = Data.ContainsKey("dateItem") ? (Data["dateItem"] as string != null && !string.IsNullOrEmpty(Data["dateItem"] as string)) ? Data["dateItem"] as string : "" : "";
                                    var sUser = Data.ContainsKey("userId") ? (Data["userId"] as string != null && !string.IsNullOrEmpty(Data["userId"] as  string)) ? Data["userId"] as string : "" : "";
                                    var sCompany = Data.ContainsKey("companyId") ? (Data["companyId"] as string != null && !string.IsNullOrEmpty(Data["companyId"] as string)) ? Data["companyId"] as string : "" : "";
                                    var sCompanyName = Data.ContainsKey("companyName") ? (Data["companyName"] as string != null && !string.IsNullOrEmpty(Data["companyName"] as string)) ? Data["companyName"] as string : "" : "";

                                    if (string.IsNullOrEmpty(comentario) == false && string.IsNullOrEmpty(titulo) == false)
                                    {
                                        // Ids are parsed only when the text is non-empty, and kept
                                        // only if positive, otherwise 0. For example, "15" gives
                                        // 15 and "-3" gives 0. Non-numeric text makes int.Parse
                                        // throw, and the calling handler's catch absorbs it.
                                        var notification = new FirebaseNotification
                                        {
                                            Title = titulo,
                                            Body = comentario,
                                            Date = date,
                                            UserId = !string.IsNullOrEmpty(sUser) && int.Parse(sUser) > 0 ? int.Parse(sUser) : 0,
                                            CompanyId = !string.IsNullOrEmpty(sCompany) &&  int.Parse(sCompany) > 0 ? int.Parse(sCompany) : 0,
                                            CompanyName = sCompanyName
                                        };

                                        // Subscribers registered for the "SavePushMessage" key
                                        // with sender type App receive the notification.
                                        MessagingCenter.Send<App, FirebaseNotification>(Application.Current as App, "SavePushMessage", notification);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a job by the name used in GetSyncJobInfo. It depends on manager having been set in
        /// OnStart.
        /// </summary>
        public async Task RunSyncJob()
        {
            await manager.Run("SyncJob");
        }

        public async Task RunScheduleNotificationsJob()
        {
            await manager.Run("ScheduleNotificationsJob");
        }

        /// <summary>
        /// The names registered here must match the strings passed to manager.Run in RunSyncJob and
        /// RunScheduleNotificationsJob.
        /// </summary>
        public void ScheduleJobs(IJobManager jobManager)
        {
            jobManager.Register(GetSyncJobInfo());
            jobManager.Register(GetNotificationsJobInfo());
        }

        /// <summary>
        /// The sync job is limited to runs with some internet access. The notifications job sets no
        /// such requirement.
        /// </summary>
        private static JobInfo GetSyncJobInfo()
        {
            return new JobInfo(
                "SyncJob",
                typeof(SyncJob))
            {
                RequiredInternetAccess = InternetAccess.Any
            };
        }

        private JobInfo GetNotificationsJobInfo()
        {
            return new JobInfo(
                "ScheduleNotificationsJob",
                typeof(ScheduleNotificationsJob));
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// An incoming app link replaces MainPage only for a logged-in user, who gets
        /// HistoryTabbedPage inside a NavigationPage. Without a session the current page stays.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            var loginPageViewModel = Services.GetRequiredService<LoginPageViewModel>();
            Page page;
            if (string.IsNullOrEmpty(AppSettings.Sesion) == false)
            {
                page = new HistoryTabbedPage();
            }
            else
            {
                page = new LoginPage(loginPageViewModel);
            }

            if (page is HistoryTabbedPage)
            {
                MainPage = new NavigationPage(page);
            }
        }

        /// <summary>
        /// Dispatched to the main thread because it is called from the Task.Run in OnStart, and
        /// alerts must be shown on the UI thread.
        /// </summary>
        private void ShowConnectionError()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.ConnectionError, AppResources.CheckConnectionProblems, "OK");

            });
        }

        /// <summary>
        /// The alert and the switch to LoginPage are queued on the main thread. The settings reset
        /// and the "authInfo" removal run right away on the calling thread, so they can finish
        /// before the page changes.
        /// </summary>
        private void LogOutNewCredentials()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.SessionClosed, AppResources.ConfigChangedContactAdmin, "OK");

                //Ir a la página principal
                var loginPageViewModel = Services.GetRequiredService<LoginPageViewModel>();

                Application.Current.MainPage = new NavigationPage(new LoginPage(loginPageViewModel));
            });

            // Clears the stored settings and the "authInfo" secure-storage entry, which ends the
            // stored session on this device.
            AppSettings.ResetAppSettings();
            SecureStorage.Remove("authInfo");
        }

    }
}
