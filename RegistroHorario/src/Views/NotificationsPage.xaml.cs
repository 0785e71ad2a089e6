/*
 * Keeps a local store of push notifications and shows them through NotificationsPageViewModel. On
 * construction the page binds its view model and, outside WinUI and Mac Catalyst, subscribes the
 * device to a Firebase topic for the current company and pin. Each time it appears it listens for
 * "SavePushMessage" from App. AddMessage stores the message unless an identical one exists and
 * records its company if new, then UpdateAll has the view model reload companies and messages in
 * the background.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Plugin.FirebasePushNotifications;
using RegistroHorario.Data;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using RegistroHorario.ViewModels;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace RegistroHorario.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NotificationsPage : ContentPage {

    #region Init

    public NotificationsPage() {
        InitializeComponent();
        
        this.BindingContext = new NotificationsPageViewModel(this.Navigation);

        if (Device.RuntimePlatform != Device.WinUI && Device.RuntimePlatform != Device.MacCatalyst) {
            this.SetTopics();
        }        
    }

    private void SetTopics() {
        // Subscribes only when notifications are on and a pin is set, so the topic always carries
        // both parts; for company 5 and pin 1234 it is wta_5_1234.
        if (AppSettings.ReceiveNotification && !string.IsNullOrEmpty(AppSettings.Pin)) {            
            Task.Run(async () => {
                CrossFirebasePushNotification.Current.SubscribeTopic($"wta_{AppSettings.EmpresaId}_{AppSettings.Pin}");
            });
        }
    }

    #endregion

    #region Basic Events

    protected override void OnAppearing() {
        base.OnAppearing();
        // Removed first, so that appearing again does not add a second subscription.
        MessagingCenter.Unsubscribe<App, FirebaseNotification>(this, "SavePushMessage");
        MessagingCenter.Subscribe<App, FirebaseNotification>(this, "SavePushMessage", AddMessage);

        this.UpdateAll();
    }

    #endregion

    #region AddMessage

    public async void AddMessage(App sender, FirebaseNotification message) {
        if (message != null) {
            try {
                Boolean InsertedMessage = false;
                var messages = await DBManager.Shared.GetMessagesAsync(0);
                if (messages != null && messages.Count > 0) {
                    // A stored message counts as a duplicate only when Body, Date and Title all
                    // match and are non-empty on both sides, so a message with any of them empty
                    // finds no match and is inserted every time it arrives.
                    var prevMessage = messages.FirstOrDefault(m => m != null && !string.IsNullOrEmpty(message.Body) && !string.IsNullOrEmpty(message.Date) && !string.IsNullOrEmpty(message.Title) && !string.IsNullOrEmpty(m.Body) && !string.IsNullOrEmpty(m.Date) && !string.IsNullOrEmpty(m.Title) && m.Body == message.Body && m.Date == message.Date && m.Title == message.Title);
                    if (prevMessage == null || string.IsNullOrEmpty(prevMessage.Title)) {
                        InsertedMessage = true;
                        await DBManager.Shared.InsertAsync(message);
                    }
                }
                else {
                    InsertedMessage = true;
                    await DBManager.Shared.InsertAsync(message);
                }

                // The company is recorded only for a newly inserted message with a positive id and
                // a name, and an existing row with the same id keeps its name.
                if (InsertedMessage && message.CompanyId > 0 && !string.IsNullOrEmpty(message.CompanyName)) {
                    var companies = await DBManager.Shared.GetCompaniesAsync();
                    if (companies != null && companies.Count > 0) {
                        var company = companies.FirstOrDefault(c => c.Id == message.CompanyId);
                        if (company == null || company.Id <= 0) {
                            var newCompany = new Company() { Id = message.CompanyId, Name = message.CompanyName };
                            await DBManager.Shared.InsertAsync(newCompany);
                        }
                    }
                    else {
                        var newCompany = new Company() { Id = message.CompanyId, Name = message.CompanyName };
                        await DBManager.Shared.InsertAsync(newCompany);
                    }
                }
            }
            catch (Exception) { }
        }

        this.UpdateAll();
    }

    #endregion

    #region UpdateAll

    private void UpdateAll() {
        if (this.BindingContext is NotificationsPageViewModel context) {
            // Both loads start on the thread pool without being awaited, so they run concurrently
            // and may finish in either order.
            Task.Run(context.LoadCompanies);
            Task.Run(context.LoadMessages);
        }
    }

    #endregion
}
