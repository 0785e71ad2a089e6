/*
 * Permission contract that checks and requests notification posting, returning a bool
 * asynchronously.
 */
using System.Threading.Tasks;

namespace RegistroHorario.Helpers
{
    public interface IPostNotificationPermissionService
    {
        Task<bool> CheckAndRequestPermissions();
    }
}
