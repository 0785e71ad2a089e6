/*
 * Error body returned by the web service, with a code, a status and a message, all read as
 * strings.
 */
using Newtonsoft.Json;

namespace RegistroHorario.Models.Sync
{
    public class ErrorCode
    {
        /// This property shows web service error
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("message")]
        public string Messege { get; set; }
    }
}
