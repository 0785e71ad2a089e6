namespace RegistroHorario.Models
{
    /// <summary>
    /// A manual correction of a record: its original date and time as text, and the reason.
    /// </summary>
    public class Incidencia
    {
        public string Fecha { get; set; }

        public string Description { get; set; }
    }
}
