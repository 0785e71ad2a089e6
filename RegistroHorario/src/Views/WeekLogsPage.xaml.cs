/*
 * Shows a week's logs with a chart, reloading both whenever the page appears or a reload message
 * arrives while it is visible.
 */
namespace RegistroHorario.Views;

public partial class WeekLogsPage : ContentPage
{
    public WeekLogsPage()
    {
        InitializeComponent();
        // After each tap the handler below clears the list's selection, so no row stays
        // highlighted.
        BindingContext = new ViewModels.WeekLogsViewModel();

        // Detecta cambios de selección
        MyListView.ItemTapped += (s, e) =>
        {
            ((ListView)s).SelectedItem = null;
        };
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Forzar la suscripción
        MessagingCenter.Subscribe<Application>(this, AppSettings.ReloadRegistrosMessage, Reload);

        if (BindingContext is ViewModels.WeekLogsViewModel viewModel)
        {
            // Both loads start on separate background tasks without awaiting, so they may run at
            // the same time and finish after this method returns.
            Task.Run(viewModel.LoadLogs);
            Task.Run(viewModel.LoadChart);
        }

        BindingContext = BindingContext;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Cancelar suscripción
        MessagingCenter.Unsubscribe<Application>(this, AppSettings.ReloadRegistrosMessage);
    }

    /// <summary>
    /// Called only between OnAppearing's subscribe and OnDisappearing's unsubscribe, so hidden
    /// pages do not reload.
    /// </summary>
    void Reload(Application sender)
    {
        if (BindingContext is ViewModels.WeekLogsViewModel viewModel)
        {
            Task.Run(viewModel.LoadLogs);
            Task.Run(viewModel.LoadChart);
        }

        BindingContext = BindingContext;
    }
}
