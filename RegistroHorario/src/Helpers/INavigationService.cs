/*
 * Navigation contract over MAUI pages: push and go back, show dialogs normally or modally with an
 * awaited bool result, and pop modals.
 */
using System.Threading.Tasks;

namespace RegistroHorario.Helpers
{
    public interface INavigationService
    {
        Task NavigateToAsync(Microsoft.Maui.Controls.Page page);
        Task GoBackAsync();
        Task<bool> ShowDialogAsync(Microsoft.Maui.Controls.Page dialog);
        Task<bool> ShowModalDialogAsync(Microsoft.Maui.Controls.Page dialog);
        Task PopModalAsync();
    }
}
