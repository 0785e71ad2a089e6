/*
 * Shows a popup in which the user enters a company and a serial of the form "**<id>". On OK it
 * asks the web service to subscribe and, if that succeeds, subscribes the device to a push topic
 * built from the id and the stored PIN. A caller awaits GetDataConfirmationAsync. That task ends
 * with true after a successful OK, false on cancel, or canceled on back when CanClose is set. The
 * page is its own binding context, so the setters raise change notifications for the entry fields.
 */
using Plugin.FirebasePushNotifications;
using RegistroHorario.Conexion;
using RegistroHorario.Models.Sync;
using RegistroHorario.Resx;
using System;
using System.Windows.Input;

namespace RegistroHorario.Views.Dialogs;

public partial class AddTopicDialog : Mopups.Pages.PopupPage
{
    public string Empresa
    {
        get => empresa;
        set
        {
            empresa = value;
            OnPropertyChanged();
        }
    }
    public string Serial
    {
        get => serial;
        set
        {
            serial = value;
            OnPropertyChanged();
        }
    }
    private string empresa;
    private string serial;
    public TaskCompletionSource<bool> TaskCompletationSource { get; private set; }
    public ICommand CancelCommand { get; private set; }
    public ICommand OkCommand { get; private set; }

    public AddTopicDialog()
    {
        InitializeComponent();
        CancelCommand = new Command(OnCancel);
        OkCommand = new Command(OnOk);
        BindingContext = this;
    }
    /// <summary>
    /// Each call replaces the completion source, so only the task from the most recent call gets a
    /// result.
    /// </summary>
    public Task<bool> GetDataConfirmationAsync(INavigation navigation)
    {
        TaskCompletationSource = new TaskCompletionSource<bool>();
        Mopups.Services.MopupService.Instance.PushAsync(this);
        return TaskCompletationSource.Task;
    }

    private void OnCancel(object obj)
    {
        ReturnResult(false);
    }

    /// <summary>
    /// The dialog stays open when the checks fail, so the user can correct the fields and tap OK
    /// again.
    /// </summary>
    private async void OnOk(object obj)
    {

        if (await CheckValuesAsync())
        {
            ReturnResult(true);

        }

    }

    private async Task<bool> CheckValuesAsync()
    {
        var result = false;

        if (!string.IsNullOrEmpty(Serial) && !string.IsNullOrEmpty(Empresa))
        {
            try
            {
                // For example, "** 42" gives the id "42". A bare "**" leaves the id empty, so the
                // service is still called but the dialog reports an error and returns false.
                if (Serial.Length > 1 && Serial[0] == '*' && Serial[1] == '*')
                {
                    string id = "";
                    if (Serial.Length > 2)
                    {
                        id = Serial.Substring(2);
                        id = id.Trim();
                    }
                    // Codigo carries the whole trimmed serial, including the leading asterisks,
                    // not only the id.
                    var response = await Conexion.Conexion.PostToWS(new AuthAction { Action = "subscribeAdmin", Empresa = Empresa.Trim(), Codigo = Serial.Trim(), Pin = AppSettings.Pin, Version = AppInfo.VersionString, Sistema = $"{DeviceInfo.Platform} - {DeviceInfo.Model}" });
                    // Any reply containing "error" in any letter case counts as a failure, as does
                    // a null reply.
                    if (response != null && response.ToLower()?.Contains("error") == false)
                    {
                        if (!string.IsNullOrEmpty(id))
                        {
                            SetTopics(id);
                            // Success is reported as soon as the topic work is scheduled, even if
                            // SetTopics skips it because notifications are off or no PIN is
                            // stored.
                            result = true;
                        }
                        else
                            await DisplayAlert(AppResources.Information, "Error al agegar el topic", AppResources.Acept);

                    }
                    else
                        await DisplayAlert(AppResources.Information, "Empresa no encontrada", AppResources.Acept);
                    id = null;

                }
                else
                    await DisplayAlert(AppResources.Information, "El serial debe comenzar con ** seguido del id Empresa", AppResources.Acept);

            }
            catch (Exception e)
            {
                await DisplayAlert(AppResources.Information, "Empresa no encontrada", AppResources.Acept);
                result = false;
            }
        }
        else
        {
            await DisplayAlert(AppResources.Information, "Debe completar todos los campos", AppResources.Acept);
            result = false;
        }
        return result;

    }

    private void SetTopics(string empresaId)
    {
        if (AppSettings.ReceiveNotification && !string.IsNullOrEmpty(AppSettings.Pin) )
        {
            // The subscription runs in the background without being awaited. The alert is sent to
            // the main thread because UI calls must run there, and it is queued before the
            // subscription is requested.
            _ = Task.Run(async () =>
            {
                var topic = $"wta_{empresaId}_{AppSettings.Pin}";
                MainThread.BeginInvokeOnMainThread(() => DisplayAlert(AppResources.Information, "Topic agregado correctamente", AppResources.Acept));
                CrossFirebasePushNotification.Current.SubscribeTopic(topic);
            });
        }
    }

    private void ReturnResult(bool result)
    {
        // A second OK tap completes nothing more.
        TaskCompletationSource?.TrySetResult(result);
        Mopups.Services.MopupService.Instance.PopAsync();
    }

    public bool CanClose { get; set; }


    /// <summary>
    /// Returning true marks the back press as handled, which keeps the popup open while CanClose is
    /// false.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (CanClose)
            TaskCompletationSource?.TrySetCanceled();
        return !CanClose;
    }

    private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
    {
        IsBusy = true;
    }

    private void Handle_Navigated(object sender, WebNavigatedEventArgs e)
    {
        IsBusy = false;
    }
}
