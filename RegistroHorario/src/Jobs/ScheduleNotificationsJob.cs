/*
 * Background job that works out when the next start-of-day notification would fire, using the
 * saved notification settings and the persisted current state. Run takes the next occurrence of
 * the configured start time and moves it to an allowed weekday when notifications are not daily.
 * It returns early when a day record that is not stopped already began on that date. GetState
 * reads the state JSON from preferences and returns null when it is missing or unreadable.
 */
using RegistroHorario.Models;
using RegistroHorario.Services;
using Shiny.Jobs;

namespace RegistroHorario.Jobs
{
    public class ScheduleNotificationsJob : IJob
    {
        public static int StartDayNotifID = 5;

        public Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            return Task.Run(() =>
            {
                CurrentState state = GetState();
                NotificationConfig notif = AppSettings.NotificationConfig;

                if (notif is not null && notif.IsActive)
                {
                    // Once today's start time has passed, the base date becomes tomorrow; at 10:00
                    // with StartTime 09:00, tomorrow is used.
                    DateTime startNotif = DateTime.Now.TimeOfDay > notif.StartTime ? DateTime.Today.AddDays(1) : DateTime.Today;
                    startNotif = startNotif.Date + notif.StartTime;


                    if (!notif.EveryDay)
                    {
                        startNotif = GetNextWeekday(startNotif, notif.GetNextDayOfWeek(startNotif.DayOfWeek));
                    }

                    if (state != null && state.State != State.Stopped)
                    {
                        if (state.Begin.Date == startNotif.Date)
                            return; //a day record is already active for that date
                    }

                    DateTime beginDateDelayed = startNotif.AddMinutes(-5);
                }
            });
        }

        public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
        {
            // Adding 7 keeps the offset within 0..6; Friday(5) to Monday(1) gives (1-5+7)%7 = 3
            // days, and the same day gives 0.
            int daysToAdd = ((int)day - (int)start.DayOfWeek + 7) % 7;
            return start.AddDays(daysToAdd);
        }

        private CurrentState GetState()
        {
            string json = Preferences.Get("CurrentState", null, "AppState");

            if (!string.IsNullOrEmpty(json))
            {
                // Malformed JSON is swallowed, so it is treated as having no saved state.
                try
                {
                    CurrentState state = Newtonsoft.Json.JsonConvert.DeserializeObject<CurrentState>(json);
                    if (state != null)
                    {
                        return state;
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
    }
}
