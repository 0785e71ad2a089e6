namespace RegistroHorario.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName: the toolkit's
    /// behavior, under the name the pages use.
    /// </summary>
    public class EventToCommandBehavior : CommunityToolkit.Maui.Behaviors.EventToCommandBehavior
    {
    }
}
