/*
 * Device information contract exposing a single read-only Pin string value.
 */
namespace RegistroHorario.Helpers
{
    public interface IDeviceInfo
    {
        public string Pin { get; }
    }
}
