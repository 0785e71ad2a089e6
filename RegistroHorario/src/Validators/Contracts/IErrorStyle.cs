/*
 * Contract for showing a validation error message on a MAUI view and clearing it.
 */
using Microsoft.Maui.Controls;

namespace RegistroHorario.Validators.Contracts
{
    public interface IErrorStyle
    {
        void ShowError( View view, string message );
        void RemoveError( View view );
    }
}
