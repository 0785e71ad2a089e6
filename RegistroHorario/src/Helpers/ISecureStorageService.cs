/*
 * Secure storage contract: async read by key, remove one key or all.
 */
using System.Threading.Tasks;

namespace RegistroHorario.Helpers;

public interface ISecureStorageService
{
    public Task<string> GetAsync(string key);
    public bool Remove(string key);
    public void RemoveAll();
}
