namespace RegistroHorario.Responses
{
    /// <summary>
    /// Shortcut index handed to ISiri.AddToSiri, in the order Start, Pause, Continue, Stop.
    /// </summary>
    public enum IntentType
    {
        PLAY_SHORTCUT,
        PAUSE_SHORTCUT,
        CONTINUE_SHORTCUT,
        STOP_SHORTCUT
    }
}
