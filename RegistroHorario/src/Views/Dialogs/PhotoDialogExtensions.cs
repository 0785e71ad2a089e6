/*
 * Pushes a photo dialog as a popup and hands back its awaitable result.
 */
using Mopups.Services;
using RegistroHorario.Helpers;
namespace RegistroHorario.Views.Dialogs;

public static class PhotoDialogExtensions
{
	public static Task<InputDialogResult> Show(this PhotoDialogPage dialog, INavigationService navigationService)
	{
		// Cancels a still-pending earlier call before replacing its source.
		dialog.tcs?.TrySetCanceled();

		dialog.tcs = new TaskCompletionSource<InputDialogResult>();

		_ = MopupService.Instance.PushAsync(dialog);

		return dialog.tcs.Task;
	}
}
