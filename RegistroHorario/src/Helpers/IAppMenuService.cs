/*
 * Contract for installing an app menu from a title and a MenuConfig.
 */
namespace RegistroHorario.Helpers
{
    public interface IAppMenuService
    {
        void SetAppMenu(string title, MenuConfig menuConfig);
    }
}
