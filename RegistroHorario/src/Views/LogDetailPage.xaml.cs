/*
 * Shows the detail of a Log bound as the page's BindingContext and reacts to taps on its time
 * entries. A tap offers the entry's available actions in an action sheet, then either fetches its
 * attachment in the background or opens the incidence form, toggling IsBusy meanwhile.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using RegistroHorario;
using RegistroHorario.Models;
using RegistroHorario.Conexion;

namespace RegistroHorario.Views;
using Resx = RegistroHorario.Resx.AppResources; // inside the namespace, so it is found before namespace RegistroHorario.Resx

public partial class LogDetailPage : ContentPage
{
    private bool isBusy = false;

    public LogDetailPage()
    {
        InitializeComponent();

        IsBusy = false;
    }

    async void Handle_ItemSelected(object sender, Microsoft.Maui.Controls.SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is Registro registro)
        {
            // Only actions that apply are offered: viewing needs an attachment, and reporting is
            // hidden once an incidence exists; with neither, no sheet appears.
            List<string> acciones = new List<string>();
            if (registro.HasAdjunto)
            {
                acciones.Add(Resx.ViewAttached);
            }
            if (!registro.HasIncidencia)
            {
                acciones.Add(Resx.IncidenceReport);
            }
            if(acciones.Any())
            {
                // The result is the chosen text, Cancel, or null if dismissed; both of those fall
                // to the last branch, which clears IsBusy.
                string accion = await DisplayActionSheet($"{registro.RTipo.ToFriendlyString()} {registro.Fecha:dddd dd/MM/yyyy HH:mm}", Resx.Cancel, null, acciones.ToArray());
                IsBusy = true;

                if (accion == Resx.ViewAttached)
                {
                    await Task.Run(async() =>
                    {
                        try
                        {
                            try
                            {
                                // A non-empty signature takes precedence over the photo as the
                                // attachment to fetch.
                                string adjunto = !String.IsNullOrEmpty(registro.Firma) ? registro.Firma : registro.Foto;
                                await GCloudHelper.GetAdjunto(AppSettings.EmpresaId.ToString(), adjunto);
                            }
                            catch (Exception ex)
                            {
                                // The failure alert is a UI call from the worker thread, so it is
                                // marshalled to the main thread.
                                await Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await DisplayAlert(Resx.Alert, Resx.NoLoadingImage, Resx.Acept);
                                });
                            }
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
                else
                if (accion == Resx.IncidenceReport)
                {
                    IsBusy = false;
                    await this.Navigation.PushAsync(new AddIncidenciaPage(registro));
                }
                else
                {
                    IsBusy = false;
                }
            }
        }
        // Clearing the selection lets the same row be tapped again; the resulting null selection
        // re-enters this handler and is ignored by the type check.
        if (sender is ListView lView)
        {
            lView.SelectedItem = null;
        }
    }

    /// <summary>
    /// Null when the BindingContext is not a Log.
    /// </summary>
    public DateTime? Fecha => (BindingContext as Log)?.Fecha;

    public bool IsBusy
    {
        get { return isBusy; }
        set
        {
            isBusy = value;
            // Notifies bindings so busy indicators follow each change.
            OnPropertyChanged("IsBusy");
        }
    }
}
