/*
 * Keeps the current token as JSON under the SecureStorage key "AuthToken" and tells whether it has
 * expired. SetCurrentAsync writes the entry, or removes it when given null; GetCurrentAsync reads
 * it back and returns null if nothing is stored.
 */
using Newtonsoft.Json;
using RegistroHorario.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RegistroHorario.Conexion
{
    public class AuthTokenModel : AuthTokenBase
    {
        public static async Task<AuthTokenModel> GetCurrentAsync()
        {
            var authString = await Microsoft.Maui.Storage.SecureStorage.GetAsync("AuthToken");

            if (authString != null)
            {
                return JsonConvert.DeserializeObject<AuthTokenModel>(authString);
            }

            return null;
        }

        public static async Task SetCurrentAsync(AuthTokenModel auth)
        {
            if (auth == null)
            {
                Microsoft.Maui.Storage.SecureStorage.Remove("AuthToken");
                return;
            }

            await Microsoft.Maui.Storage.SecureStorage.SetAsync("AuthToken", JsonConvert.SerializeObject(auth));
        }

        [JsonProperty(PropertyName = "created")]
        public long Created { get; set; }

        [JsonIgnore]
        public bool IsValid => TimeUtils.FromEpochTime(Created).AddSeconds(Expires_in) > DateTime.Now;
    }
}
