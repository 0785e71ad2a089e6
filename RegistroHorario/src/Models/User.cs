/*
 * A user of the selected company as listed by the web service and stored in SQLite. Photo,
 * signature and location requirements come from per-user mode strings. When the mode is "default"
 * or "d", they fall back to the company-wide AppSettings flags.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace RegistroHorario.Models
{
    public class User
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonProperty("idUsuario")]
        public int IdUsuario { get; set; }

        [JsonProperty("sNombre")]
        public string Nombre { get; set; }

        [JsonProperty("userPin")]
        public string Pin { get; set; }

        [JsonProperty("userSerial")]
        public string Serial { get; set; }

        [JsonProperty("gps_gps", NullValueHandling = NullValueHandling.Ignore)]
        public string sCaptureLocation { get; set; }

        [JsonProperty("sMode")]
        public string Mode { get; set; }

        [JsonProperty("idDevice")]
        public int IdDevice { get; set; }

        [JsonProperty("bActivado", NullValueHandling = NullValueHandling.Ignore)]
        public string Activo { get; set; }

        [Ignore, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public CurrentState CurrentState {
            // Builds a new CurrentState from Begin and State on every read; the property is not a
            // table column.
            get => new CurrentState(Begin, State);
        }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("datetime", NullValueHandling = NullValueHandling.Ignore)]
        public string Datetime { get; set; }

        /// <summary>
        /// Mode "firma" always requires a signature, and "default" defers to
        /// AppSettings.FirmaRequiered. Any other mode, or an empty one, requires none, and
        /// FotoRequiered applies the same rule with "foto".
        /// </summary>
        public bool FirmaRequiered => !string.IsNullOrEmpty(Mode) && (Mode == "firma" || (Mode == "default" && AppSettings.FirmaRequiered));
        public bool FotoRequiered => !string.IsNullOrEmpty(Mode) && (Mode == "foto" || (Mode == "default" && AppSettings.FotoRequiered));
        /// <summary>
        /// Value "t" always captures location, "d" follows AppSettings.CaptureLocation, and
        /// anything else never does.
        /// </summary>
        public bool CaptureLocation => !string.IsNullOrEmpty(sCaptureLocation) && (sCaptureLocation == "t" || (sCaptureLocation == "d" && AppSettings.CaptureLocation));

        /// <summary>
        /// Until set, defaults to local time one day before the object was created.
        /// </summary>
        public DateTime Begin { get; set; } = DateTime.Now.AddDays(-1);

        /// <summary>
        /// Written to and read from JSON as the enum name rather than a number, starting as
        /// Stopped.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public State State { get; set; } = State.Stopped;
    }
}
