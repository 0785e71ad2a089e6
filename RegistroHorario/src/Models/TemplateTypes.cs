namespace RegistroHorario.Models
{
    /// <summary>
    /// The type of a user's last event as the server sends it (User.Type); the values are those of
    /// RegistroTipo, since the code casts one to the other.
    /// </summary>
    public static class TemplateTypes
    {
        public const int Entrada = (int)RegistroTipo.Inicio;
        public const int Pausa = (int)RegistroTipo.InicioPausa;
        public const int Reincorporación = (int)RegistroTipo.FinPausa;
        public const int Salida = (int)RegistroTipo.Fin;
    }
}
