namespace RegistroHorario.Models
{
    /// <summary>
    /// Representa los parámetros de configuración generales de aplicación.
    /// Tiene una Key (Clave) y un Valor (Value)
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// Clave is the lookup key that NotificationConfig matches exactly, for example "startH".
        /// Value holds the raw text, which that class parses.
        /// </summary>
        public Parameters(string clave, string valor)
        {
            this.Clave = clave;
            this.Value = valor;
        }

        /// <summary>
        /// The backend JSON uses the lowercase names "clave" and "value".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("clave")]
        public string Clave { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
    }
}
