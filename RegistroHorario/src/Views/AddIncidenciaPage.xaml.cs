/*
 * Page for correcting one Registro. While it is visible, it answers the view model's
 * "validateForm" message by running the form group's Update on the main thread.
 */
using RegistroHorario.Models;
using RegistroHorario.ViewModels;
using Microsoft.Maui.Controls;

namespace RegistroHorario.Views;

public partial class AddIncidenciaPage : ContentPage
{
    public AddIncidenciaPage(Registro registro)
    {
        InitializeComponent();
        BindingContext = new AddIncidenciaViewModel(Navigation, registro);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The view model asks for the form's errors before it checks Detalles; as on LoginPage.
        MessagingCenter.Subscribe<AddIncidenciaViewModel>(this, "validateForm", (arg) =>
        {
            Device.BeginInvokeOnMainThread(() => form.Update());
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Pairs with the subscription in OnAppearing, so each appearance holds exactly one, and a
        // hidden page no longer validates.
        MessagingCenter.Unsubscribe<AddIncidenciaViewModel>(this, "validateForm");
    }
}
