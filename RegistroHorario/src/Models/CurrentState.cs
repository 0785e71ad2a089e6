using System;

namespace RegistroHorario.Models
{
    /// <summary>
    /// The clock state and when its current phase (work, pause or finish) began. Kept as JSON in
    /// the "CurrentState" preference of the "AppState" share.
    /// </summary>
    public class CurrentState
    {
        public CurrentState()
        {
        }

        public CurrentState(DateTime begin, State state)
        {
            Begin = begin;
            State = state;
        }

        public DateTime Begin { get; set; }

        public State State { get; set; } = State.Stopped;
    }
}
