/*
 * Widget contract: push the current state, pause time and start date, plus an optional maximum
 * time.
 */
using System;
using RegistroHorario.Models;

namespace RegistroHorario.Helpers
{
    public interface IWidgetService
    {
        void UpdateWidgetInfo( CurrentState currentState, double pauseTime, DateTime startDate );
        void UpdateMaxTimeInfo( TimeSpan? time );
    }
}
