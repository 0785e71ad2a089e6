/*
 * Single-method contract for opening the settings screen.
 */
namespace RegistroHorario.Helpers
{
    public interface ISettingsService
    {
        void OpenSettings();
    }
}
