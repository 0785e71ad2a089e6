/*
 * Contract for reading the current culture and setting a new locale.
 */
using System.Globalization;

namespace RegistroHorario.Helpers
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
