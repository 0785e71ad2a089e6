using System;
using Newtonsoft.Json;

namespace RegistroHorario.Models.Sync
{
    public abstract class SyncAction : ISyncAction
    {
        /// <summary>
        /// Name of the web service action; Sesion is read from settings each time it is serialized.
        /// </summary>
        public abstract string Action { get; }
        /// Sesion GUID obtained from web service Login as string
        public string Sesion => AppSettings.Sesion;
    }
}
