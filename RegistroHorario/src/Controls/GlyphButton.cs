namespace RegistroHorario.Controls
{
    /// <summary>
    /// The parameter type of PauseCommand; MainPage binds that command without a CommandParameter, so it receives null.
    /// </summary>
    public class GlyphButton : Button
    {
    }
}
