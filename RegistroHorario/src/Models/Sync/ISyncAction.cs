/*
 * Sync action contract: Ignore keeps Action and Sesion out of SQLite columns, while JSON names
 * them sAction and sSesion.
 */
using SQLite;
using Newtonsoft.Json;

namespace RegistroHorario.Models.Sync
{
    public interface ISyncAction
    {
        [Ignore]
        [JsonProperty( PropertyName = "sAction" )]
        public string Action{ get; }
        [Ignore]
        [JsonProperty( PropertyName = "sSesion" )]
        public string Sesion { get; }
    }
}
