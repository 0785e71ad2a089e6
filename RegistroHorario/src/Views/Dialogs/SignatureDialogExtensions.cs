using Mopups.Services;
using RegistroHorario.Helpers;
namespace RegistroHorario.Views.Dialogs;
public static class SignatureDialogExtensions
{
    //Show dialog and wait for a response, only one dialog should be showed at the same time, elsevere will be canceled
    public static Task<InputDialogResult> Show(this SignatureDialog dialog,INavigationService navigationService)
    {
        //cancel a previous result if exists
        dialog.tcs?.TrySetCanceled();
        // The task completes only when the dialog sets a result on this source; replacing it
        // leaves any earlier awaiter cancelled, never hanging.
        dialog.tcs = new TaskCompletionSource<InputDialogResult>();
        // The push is not awaited, so the caller gets the task while the pop-up is still opening.
        MopupService.Instance.PushAsync(dialog);

        return dialog.tcs.Task;
    }
}

public class InputDialogResult
{
    public InputDialogResult(bool ok, string path)
    {
        Ok = ok;
        Value = path;
    }

    public bool Ok { get; }

    public string Value { get; }
}
