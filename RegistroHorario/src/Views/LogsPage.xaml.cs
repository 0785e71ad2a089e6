/*
 * Shows a list of logs bound to a view model built with this page's navigation, loading them in
 * the background when the page appears or when a reload message arrives, and forwarding each
 * tapped log to the view model.
 */
namespace RegistroHorario.Views;

public partial class LogsPage : ContentPage
{
    public LogsPage()
    {
        InitializeComponent();
        BindingContext = new ViewModels.LogsViewModel(Navigation);
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Subscribed only while visible; OnDisappearing removes it, so reload messages sent while
        // the page is hidden are ignored.
        MessagingCenter.Subscribe<Application>(this, AppSettings.ReloadRegistrosMessage, Reload);

        if (BindingContext is ViewModels.LogsViewModel model)
            Task.Run(model.LoadLogs);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MessagingCenter.Unsubscribe<Application>(this, AppSettings.ReloadRegistrosMessage);
    }

    void Reload(Application sender)
    {
        if (BindingContext is ViewModels.LogsViewModel model)
            Task.Run(model.LoadLogs);
    }

    void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem below raises this event again with an empty selection;
        // FirstOrDefault then yields null and the match skips it.
        if (e.CurrentSelection.FirstOrDefault() is Models.Log log)
        {
            (BindingContext as ViewModels.LogsViewModel).HandledLogSelected(log);
            ((CollectionView)sender).SelectedItem = null; // Deselecciona para futuros toques
        }
    }
}
