/*
 * Tree-shaped menu entry: a title, an enabled flag, an action, and a child list that starts empty
 * and cannot be replaced.
 */
using System;
using System.Collections.Generic;

namespace RegistroHorario.Helpers
{
    public class MenuItem
    {
        public MenuItem()
        {
            SubMenus = new List<MenuItem>();
        }

        public string ItemTitle { get; set; }

        public List<MenuItem> SubMenus { get; }

        public bool IsEnabled { get; set; }

        public Action Action { get; set; }
    }
}
