/*
 * Shows the login screen bound to its view model. While the page is visible, each "validateForm"
 * message from that view model makes the form re-run Update on the main thread. The subscription
 * is removed when the page disappears.
 */
using RegistroHorario.ViewModels;
using Microsoft.Maui.Controls;

namespace RegistroHorario;

public partial class LoginPage : ContentPage
{
	public LoginPage(LoginPageViewModel viewModel)
	{
        try
        {
            InitializeComponent();
            this.BindingContext = viewModel;
            
        } catch (Exception ex)
        {
            var inner = ex.InnerException;
        }
        
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            // Subscribing here and unsubscribing in OnDisappearing leaves at most one live
            // subscription per appearance.
            MessagingCenter.Subscribe<LoginPageViewModel>(this, "validateForm", (arg) =>
            {
                // Update touches the UI, so the call is marshalled onto the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The null-conditional skips the call if the form element is not set.
                        form?.Update();
                    }
                    catch (Exception)
                    {
                        // Ignorar
                    }
                });
            });
        }
        catch (Exception)
        {
            // Ignorar
        }
    }

    // Metodo para limpiar recursos cuando la página desaparece
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Cancelar suscripciones
        MessagingCenter.Unsubscribe<LoginPageViewModel>(this, "validateForm");
    }

}
