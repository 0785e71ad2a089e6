/*
 * Shows a privacy page in a popup and returns the user's choice as a task.
 * GetDataConfirmationAsync creates a new completion source and navigates to the popup. Ok or
 * Cancel later completes it with true or false and closes the popup. The back button and
 * background taps cancel the pending task only when CanClose is set.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Services;
using RegistroHorario.Helpers;
using RegistroHorario.Resx;

namespace RegistroHorario.Views.Dialogs;

public partial class TermsDialog : PopupPage
{
    public ICommand CancelCommand { get; private set; }
    public ICommand OkCommand { get; private set; }
    /// <summary>
    /// Set after the first Ok or Cancel, so a second tap cannot complete the task again.
    /// </summary>
    public bool pressedButton = false;

    public TermsDialog()
    {
        try {
            InitializeComponent();

            Browser.Source = AppResources.HttpWorktimeappInfoPrivacy;
            CancelCommand = new Command(OnCancel);
            OkCommand = new Command(OnOk);
            BindingContext = this;
        }
        catch(Exception ex) {   
            var innerException = ex.InnerException;
        }
    }
    void OnCancel(object obj)
    {
        if (!pressedButton)
        {
            ReturnResult(false);
            pressedButton = true;
        }
    }
    void OnOk(object obj)
    {
        if (!pressedButton)
        {
            ReturnResult(true);
            pressedButton = true;
        }
    }

    void ReturnResult(bool result)
    {
        // Null-conditional because the buttons can be used before GetDataConfirmationAsync has
        // created a source.
        TaskCompletationSource?.SetResult(result);
        MopupService.Instance.PopAsync(true);
    }

    private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
    {
        IsBusy = true;
    }

    void Handle_Navigated(object sender, WebNavigatedEventArgs e)
    {
        IsBusy = false;
    }
 
    #region Common Implemenation

    public bool CanClose
    {
        get;set;
    }

    public TaskCompletionSource<bool> TaskCompletationSource
    {
        get; private set;
    }

    protected override bool OnBackButtonPressed()
    {
        if(CanClose){
            TaskCompletationSource?.TrySetCanceled();
        }
        // Returning true marks the back press as handled, so the popup stays open while CanClose
        // is false.
        return !CanClose;
    }

    public Task<bool> GetDataConfirmationAsync(INavigationService navigation)
    {
        // Replaces any earlier source without completing it, so a caller still awaiting a previous
        // call keeps waiting.
        TaskCompletationSource = new TaskCompletionSource<bool>();
        
        navigation.NavigateToAsync(this);

        return TaskCompletationSource.Task;
    }

    protected override bool OnBackgroundClicked()
    {
        if(CanClose){
            TaskCompletationSource?.TrySetCanceled();
        }
        return CanClose;
    }
    #endregion
}
