namespace RegistroHorario.Models
{
    /// <summary>
    /// A pause reason configured for the company; it comes in the login response.
    /// </summary>
    public class Actividad
    {
        public int Id { get; set; }

        public string Nombre { get; set; }
    }
}
