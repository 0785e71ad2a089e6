/*
 * Native helper contract that reports the operating system version as an integer.
 */
namespace RegistroHorario.Helpers
{
    public interface INativeHelper
    {
        int GetOsVersion();
    }
}
