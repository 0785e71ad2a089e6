/*
 * Siri contract: add an action by integer code, list shortcuts and types.
 */
using System.Collections.Generic;

namespace RegistroHorario.Helpers
{
    public interface ISiri
    {
        void AddToSiri(int action);
        List<string> GetShortcuts();
        string GetShortcutsTypes();
    }
}
