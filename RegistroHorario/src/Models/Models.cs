/*
 * Defines the RegistroTipo entry kinds and the working State; EnumMember values make data-contract
 * serialization write each member as its own name.
 */
using SQLite;
using System.Runtime.Serialization;

namespace RegistroHorario.Models
{
    public enum RegistroTipo
    {
        [EnumMember(Value = "Inicio")]
        Inicio,
        [EnumMember(Value = "InicioPausa")]
        InicioPausa,
        [EnumMember(Value = "FinPausa")]
        FinPausa,
        [EnumMember(Value = "Fin")]
        Fin,
    }
    public enum State
    {
        [EnumMember(Value = "Working")]
        Working,
        [EnumMember(Value = "Paused")]
        Paused,
        [EnumMember(Value = "Stopped")]
        Stopped
    }
}
