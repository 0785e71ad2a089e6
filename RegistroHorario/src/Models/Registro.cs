/*
 * A single clock event, stored as a SQLite row and posted as JSON to the web service. The Location
 * and Incidencia objects are stored as JSON text through the LocationJson and IncidenciaJson
 * pairs. The outgoing JSON carries the photo and signature file names, the company id taken from
 * AppSettings, and the inherited action name and session. RegistroTipoExtensions turns the record
 * type into a localized label.
 */
using System;
using Newtonsoft.Json;
using RegistroHorario.Helpers;
using RegistroHorario.Models.Sync;
using RegistroHorario.Resx;
using SQLite;
using LatLong = RegistroHorario.Models.LatLong;

namespace RegistroHorario.Models
{
    public class Registro : SyncAction
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Written as epoch milliseconds through JSONEpochConverter, while DFecha below uses
        /// Json.NET's default date text.
        /// </summary>
        [JsonConverter(typeof(JSONEpochConverter))]
        public DateTime Fecha { get; set; }

        /// <summary>
        /// The enum is kept only in the table; the service receives ITipo under the name Tipo
        /// instead.
        /// </summary>
        [JsonIgnore]
        public RegistroTipo RTipo { get; set; }

        [Ignore]
        public LatLong Location { get; set; }

        public string Direccion { get; set; }

        [JsonIgnore]
        public string LocationJson {
            // Location is not a column, so SQLite stores this string instead. It serializes
            // Location when read and parses the text when written, and null or empty text means no
            // location.
            get => Location != null ? JsonConvert.SerializeObject(Location) : null;
            set => Location = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<LatLong>(value) : null;
        }

        [JsonIgnore]
        public bool IsSynced { get; set; }

        /// <summary>
        /// The id assigned by the service, sent as Id only when it is non-zero; zero means no id is
        /// known yet.
        /// </summary>
        [JsonProperty("Id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int RemoteId { get; set; }

        /// This property is used for display any incidences, messages or info about the report
        /// We try to read this property in 3rd party timesheet
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), Ignore]
        public Incidencia Incidencia { get; set; }

        [JsonIgnore]
        public string IncidenciaJson {
            // Same pattern as LocationJson, applied to Incidencia.
            get => Incidencia != null ? JsonConvert.SerializeObject(Incidencia) : null;
            set => Incidencia = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<Incidencia>(value) : null;
        }

        public string Firma { get; set; }

        public string Foto { get; set; }

        /// It indicates if we have a photo or signature
        [JsonIgnore, Ignore]
        public bool HasAdjunto => !string.IsNullOrEmpty(Firma) || !string.IsNullOrEmpty(Foto);
        [JsonIgnore, Ignore]
        public bool HasIncidencia => Incidencia != null;

        /// <summary>
        /// Read from AppSettings at serialization time, so it reflects the company selected at that
        /// moment, not the one selected when the record was created.
        /// </summary>
        [JsonProperty("idEmpresa")]
        public int IdEmpresa => AppSettings.EmpresaId;

        [JsonProperty("Tipo")]
        public int ITipo { get; set; }

        public int MotivoPausa { get; set; }

        public int UserId { get; set; }

        [JsonProperty("fechahora")]
        public DateTime DFecha { get; set; }

        [JsonProperty("sSerial")]
        public string Serial { get; set; }

        /// <summary>
        /// For HTTP POST
        /// </summary>
        public override string Action => "postReport";

        /// <summary>
        /// For HTTP GET
        /// </summary>
        [JsonProperty("sVersion")]
        public string Version { get; set; }
        [JsonProperty("sPin")]
        public string Pin { get; set; }
    }

    public static class RegistroTipoExtensions
    {
        /// <summary>
        /// Maps each of the four record types to its localized label; any other value returns null.
        /// </summary>
        public static string ToFriendlyString(this RegistroTipo me)
        {
            switch (me)
            {
                case RegistroTipo.Inicio:
                    return AppResources.OnStart;
                case RegistroTipo.InicioPausa:
                    return AppResources.Pause;
                case RegistroTipo.FinPausa:
                    return AppResources.EndOfPause;
                case RegistroTipo.Fin:
                    return AppResources.End;
                default:
                    return null;
            }
        }
    }
}
