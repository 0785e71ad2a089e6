/*
 * Request body for login and related web service calls. The same shape carries the version and
 * system for update checks, and a push token with user and company ids for notification
 * registration. The caller sets Action for each call.
 */
using Newtonsoft.Json;

namespace RegistroHorario.Models.Sync
{
    // Send and Recieve login
    public class AuthAction
    {
        [JsonProperty("sAction")]
        public string Action { get; set; }

        /// <summary>
        /// Has no setter and is always serialized as "wta".
        /// </summary>
        [JsonProperty("sLinea")]
        public string Linea => "wta";

        [JsonProperty("sPin")]
        public string Pin { get; set; }

        [JsonProperty("sCodigo")]
        public string Codigo { get; set; }

        /// <summary>
        /// The password is sent under the key sText.
        /// </summary>
        [JsonProperty("sText")]
        public string Pwd { get; set; }

        [JsonProperty("sEmpresa")]
        public string Empresa { get; set; }

        #region UPDATE

        [JsonProperty("sVersion")]
        public string Version { get; set; }

        [JsonProperty("sSistema")]
        public string Sistema { get; set; }

        #endregion

        #region PUSH NOTIFICATIONS
        /// <summary>
        /// The push token is sent as sGCM; Id here is a string, while the user and company ids are
        /// ints.
        /// </summary>
        [JsonProperty("sGCM")]
        public string PushToken { get; set; }
        
        [JsonProperty("iId")]
        public string Id { get; set; }

        // User
        [JsonProperty("sUsuario")]
        public string Usuario { get; set; }
        [JsonProperty("IdUsuario")]
        public int IdUsuario { get; set; }

        // Account
        [JsonProperty("idEmpresa")]
        public int IdEmpresa { get; set; }
        #endregion
    }
}
