/*
 * Builds the configuration page with a fresh ConfigPageViewModel and passes the string payload of
 * each "PassData" MessagingCenter message to its SetShortcutButtons.
 */
using Microsoft.Maui.Controls;

namespace RegistroHorario.Views
{
    public partial class ConfigPage : ContentPage
    {
        public ConfigPage()
        {
            InitializeComponent();
            BindingContext = new ViewModels.ConfigPageViewModel();
            // The subscription accepts any sender and payload type, and null payloads are skipped.
            // A non-null payload must be a string for the cast below.
            MessagingCenter.Subscribe<object, object>(this, "PassData", (sender, args) => {
                if (args != null)
                {
                    string data = (string)args;

                    // BindingContext is read when each message arrives, so the current view model
                    // receives the data.
                    var viewModel = BindingContext as ViewModels.ConfigPageViewModel;
                    if (viewModel != null)
                    {
                        viewModel.SetShortcutButtons(data);
                    }
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


    }
}
