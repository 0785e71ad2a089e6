/*
 * Menu title plus an item list created empty, which can be filled but not replaced.
 */
using System.Collections.Generic;

namespace RegistroHorario.Helpers
{
    public class MenuConfig
    {
        public MenuConfig()
        {
            MenuItems = new List<MenuItem>();
        }

        public string MenuTitle { get; set; }

        public List<MenuItem> MenuItems { get; }
    }
}
