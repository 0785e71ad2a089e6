/*
 * Login profile returned by the web service and also stored as a SQLite row, holding the user,
 * company, session, capture requirements and access level. Parameters, activities, users and the
 * current record are marked Ignore, so they travel only in JSON and are not stored in the table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace RegistroHorario.Models
{
    public class Profile
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// The current user
        [JsonProperty("lId")]
        public int UserId { get; set; }

        /// The seleted Company (timesheet)
        [JsonProperty("iIdEmpresa")]
        public int EmpresaId { get; set; }

        [JsonProperty("sEmpresa")]
        public string Empresa { get; set; }

        [JsonProperty("sNombre")]
        public string Usuario { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore makes a JSON null leave the bool at its current value, false by
        /// default, instead of trying to assign null to it; the next two flags work the same way.
        /// </summary>
        [JsonProperty("bHaceFotos", NullValueHandling = NullValueHandling.Ignore)]
        public bool FotoRequiered { get; set; }

        [JsonProperty("bFirma", NullValueHandling = NullValueHandling.Ignore)]
        public bool FirmaRequiered { get; set; }

        [JsonProperty("bGps", NullValueHandling = NullValueHandling.Ignore)]
        public bool CaptureLocation { get; set; }

        [JsonProperty("sSesion")]
        public string Sesion { get; set; }

        [JsonProperty("parametros"), Ignore]
        public Parameters[] Parameters { get; set; }

        [JsonProperty("actividades"), Ignore]
        public List<Actividad> Actividades { get; set; }

        /// <summary>
        /// IsAdmin treats level 2 as administrator; every other value counts as a regular user.
        /// </summary>
        [JsonProperty("lNivelAcceso")]
        public int NivelAcceso { get; set; }

        /// Shows whether the current user is admin or not
        [JsonIgnore, Ignore]
        public bool IsAdmin { get => NivelAcceso == 2; }

        /// List of all users
        [JsonProperty("users"), Ignore]
        public List<User> Users { get; set; }

        [JsonProperty("registro"), Ignore]
        public Registro CurrentRegistro { get; set; }

        /// Shows whether the current login obtained from web service is valid or not
        public bool IsValid
        {
            get
            {
                // All three conditions must hold: a non-empty session plus positive user and
                // company ids. A reply missing any of them gives an invalid profile.
                return !string.IsNullOrEmpty(Sesion) && UserId > 0 && EmpresaId > 0;
            }
        }
    }
}
