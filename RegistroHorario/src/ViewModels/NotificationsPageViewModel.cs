/*
 * Backs a page that lists stored notification messages, optionally narrowed to one company, and
 * lets the user pick a company, confirm a topic dialog or open a web panel. LoadCompanies fills
 * Companies. SelectCompany turns the user's choice into CompanySelected and then calls
 * LoadMessages, which reads CompanySelected to fetch from DBManager. LoadMessages2 is a variant
 * that also derives the company list from the messages. Each loader raises IsBusy first and queues
 * every property change onto the main thread. On an exception it reports to App Center Crashes and
 * clears the loaded data instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Plugin.FirebasePushNotifications;
using RegistroHorario.Data;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using RegistroHorario.Resx;
using RegistroHorario.Views.Dialogs;

namespace RegistroHorario.ViewModels
{
    public class NotificationsPageViewModel : BaseViewModel
    {
        private List<FirebaseNotification> _messages;
        public List<FirebaseNotification> Messages
        {
            get { return _messages; }
            set
            {
                _messages = value;
                OnPropertyChanged(nameof(Messages));
            }
        }

        public List<Company> _companies;
        public List<Company> Companies
        {
            get { return _companies; }
            set
            {
                _companies = value;
                OnPropertyChanged(nameof(Companies));
            }
        }

        Company _companySelected;
        /// <summary>
        /// Read by both message loaders; a null selection or an Id of 0 or less means all
        /// companies.
        /// </summary>
        public Company CompanySelected
        {
            get { return _companySelected; }
            set
            {
                _companySelected = value;
                OnPropertyChanged(nameof(CompanySelected));
            }
        }

        bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        string _title;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        bool _isAllSelected;
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                _isAllSelected = value;
                OnPropertyChanged(nameof(IsAllSelected));
            }
        }

        /// <summary>
        /// Held weakly so the view model doesn't keep the page's navigation alive; OpenAddTopics
        /// does nothing once it has been collected.
        /// </summary>
        private readonly WeakReference<INavigation> NavigationDelegate;
        public ICommand CommandOpenBrowser { get; private set; }
        public ICommand CommandAddTopic { get; private set; }
        public ICommand CommandSelectionIndex { get; private set; }


        /// <summary>
        /// Each command wraps an async method in an async lambda, so executing the command returns
        /// before the work finishes.
        /// </summary>
        public NotificationsPageViewModel(INavigation navigation)
        {
            NavigationDelegate = new WeakReference<INavigation>(navigation);
            CommandOpenBrowser = new Command(async () => await OpenBrowserAsync());
            CommandAddTopic = new Command(async () => await OpenAddTopics());
            CommandSelectionIndex = new Command(async () => await SelectCompany());
        }

        /// <summary>
        /// Does nothing when Companies is null or empty. Otherwise it offers one entry per company
        /// with a non-empty Title and reloads messages for the choice.
        /// </summary>
        private async Task SelectCompany()
        {
            if (Companies != null && Companies.Count > 0)
            {
                var companies = new List<string>();

                foreach (var company in Companies)
                {
                    if (company != null && !string.IsNullOrEmpty(company.Title))
                    {
                        companies.Add(company.Title);
                    }
                }

                // Tapping Cancel returns the cancel text, so both that and an empty or null result
                // leave the selection unchanged.
                var option = await Application.Current.MainPage.DisplayActionSheet(AppResources.SelectOption, AppResources.Cancel, null, companies.ToArray());
                if (!string.IsNullOrEmpty(option) && option != AppResources.Cancel)
                {
                    // Matches by Title, so with duplicate titles the first company in the list
                    // wins.
                    CompanySelected = Companies.FirstOrDefault(c => c.Title == option);

                    await LoadMessages();
                }
            }
        }

        private async Task OpenAddTopics()
        {
            if (NavigationDelegate.TryGetTarget(out var navigation))
            {
                var dialog = new AddTopicDialog();

                var response = await dialog.GetDataConfirmationAsync(navigation);

                // SetTopics runs on a thread-pool thread, and only after the dialog is confirmed.
                if (response) await Task.Run(SetTopics);
            }
        }

        private async Task SetTopics()
        {
            if (AppSettings.ReceiveNotification == false || string.IsNullOrEmpty(AppSettings.Pin)) return;

            // Combines company id and Pin; for example, EmpresaId 12 and Pin 4321 give
            // "wta_12_4321".
            string topic = "wta_" + AppSettings.EmpresaId + "_" + AppSettings.Pin;
            CrossFirebasePushNotification.Current.SubscribeTopic(topic);
        }

        private async Task OpenBrowserAsync()
        {
            // Opens the fixed panel page in the platform's preferred browser, tinted with the
            // app's PrimaryColor and TextColor resources; these must hold Color values for the
            // casts to succeed.
            await Browser.OpenAsync(new Uri("http://timepanel.example/panel/global.php"), new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show,
                PreferredToolbarColor = (Color)Application.Current.Resources["PrimaryColor"],
                PreferredControlColor = (Color)Application.Current.Resources["TextColor"]
            });
        }

        public async Task LoadCompanies()
        {
            // Raised on the main thread before the database read; every exit path below clears it
            // there as well.
            MainThread.BeginInvokeOnMainThread(() => IsBusy = true);

            try
            {
                var companies = await DBManager.Shared.GetCompaniesAsync();

                if (companies != null && companies.Count > 0)
                {
                    if (companies.Count > 1)
                    {
                        companies.Insert(0, new Company
                        {
                            Id = -1,
                            Name = "Todos"
                        });
                    }

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Companies = companies;
                        IsBusy = false;
                    });
                }
                else
                    MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
            }
            catch (Exception ex)
            {
                // Common exception handler
                Crashes.TrackError(ex);
                // Reset state
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // On failure both lists are cleared, so the page shows nothing rather than
                    // stale data.
                    Companies = null;
                    Messages = null;
                    IsBusy = false;
                });
            }
        }

        public async Task LoadMessages()
        {
            MainThread.BeginInvokeOnMainThread(() => IsBusy = true);

            try
            {
                var IdCompany = CompanySelected != null && CompanySelected.Id > 0 ? CompanySelected.Id : 0;
                var messages = await DBManager.Shared.GetMessagesAsync(IdCompany);

                if (messages != null && messages.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Title = (CompanySelected != null && !string.IsNullOrEmpty(CompanySelected.Title)) ? CompanySelected.Title : "Todos";
                        IsAllSelected = Title == "Todos";
                        Messages = messages;
                        IsBusy = false;
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Title = (CompanySelected != null && !string.IsNullOrEmpty(CompanySelected.Title)) ? CompanySelected.Title : "Todos";
                        IsAllSelected = Title == "Todos";
                        // No messages leaves Messages null, not an empty list.
                        Messages = null;
                        IsBusy = false;
                    });
                }
            }
            catch (Exception ex)
            {
                // Common exception handler
                Crashes.TrackError(ex);
                // Reset state
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Title = (CompanySelected != null && !string.IsNullOrEmpty(CompanySelected.Title)) ? CompanySelected.Title : "Todos";
                    IsAllSelected = Title == "Todos";
                    Messages = null;
                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Fetches like LoadMessages, but also builds Companies from the messages when none are
        /// loaded, filters by the selected company in memory and orders newest first. On error it
        /// clears Companies as well.
        /// </summary>
        public async Task LoadMessages2()
        {
            MainThread.BeginInvokeOnMainThread(() => IsBusy = true);

            try
            {
                var companies = new List<Company>();

                var IdCompany = CompanySelected != null && CompanySelected.Id > 0 ? CompanySelected.Id : 0;
                var messages = await DBManager.Shared.GetMessagesAsync(IdCompany);

                if (messages != null && messages.Count > 0)
                {
                    if (Companies == null || Companies.Count <= 0)
                    {
                        foreach (var m in messages)
                        {
                            if (m != null && !string.IsNullOrEmpty(m.CompanyName) && m.CompanyId > 0)
                            {
                                var comp = companies.FirstOrDefault(com => com.Id == m.CompanyId);
                                if (comp == null || comp.Id <= 0)
                                {
                                    var newComp = new Company() { Id = m.CompanyId, Name = m.CompanyName };
                                    companies.Add(newComp);
                                }
                            }
                        }

                        companies.Insert(0, new Company
                        {
                            Id = -1,
                            Name = "Todos"
                        });
                    }

                    //Return messages by company if one is selected for the rest return all messages
                    if (IdCompany > 0)
                    {
                        // Keeps only messages whose CompanyId equals the selected company.
                        messages = messages.Where(m => m.CompanyId == IdCompany).ToList();
                    }

                    messages = messages.OrderByDescending(m => m.Date).ToList();
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Title = (CompanySelected != null && !string.IsNullOrEmpty(CompanySelected.Title)) ? CompanySelected.Title : "Todos";

                    // Checked again on the main thread, so a list set meanwhile by another loader
                    // is kept. Otherwise the list built above, which may be empty, is used.
                    if (Companies == null || Companies.Count <= 0)
                    {
                        Companies = companies;
                    }

                    // Unlike LoadMessages, an empty result is passed on as returned rather than
                    // replaced by null.
                    Messages = messages;
                    IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                // Common exception handler
                Crashes.TrackError(ex);
                // Reset state
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Companies = null;
                    Messages = null;
                    IsBusy = false;
                });
            }
        }
    }
}
