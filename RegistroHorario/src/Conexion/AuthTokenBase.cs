/*
 * Maps the JSON fields access_token, refresh_token and expires_in onto properties, so a token
 * response deserializes straight into this type.
 */
using Newtonsoft.Json;

namespace RegistroHorario.Conexion
{
    public class AuthTokenBase
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
        [JsonProperty(PropertyName = "expires_in")]
        public long Expires_in { get; set; }
    }
}
