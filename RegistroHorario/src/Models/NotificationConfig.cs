/*
 * Turns the backend's key/value parameter array into notification settings: working start and end
 * times, a total time, an end-notification value, an on/off flag and the enabled weekdays. It then
 * answers which weekday the next notification day falls on. The array constructor rejects a
 * missing startH, endH, totalH or weekdays entry with InvalidOperationException and parses the
 * rest. With the parameterless constructor or a null array, every value keeps its default:
 * TotalTime is eight hours, the other times are zero, NotifEnd is 0 and every flag is false.
 */
using System;
using System.Linq;

namespace RegistroHorario.Models
{
    /// <summary>
    /// Parámetros de configuración recibidos del backend
    /// </summary>
    public class NotificationConfig
    {
        private int notifEnd;
        private TimeSpan startTime;
        private TimeSpan endTime;
        /// <summary>
        /// Eight hours is only a default; a parsed totalH replaces it.
        /// </summary>
        private TimeSpan totalTime = new TimeSpan(8, 0, 0);

        public NotificationConfig()
        {

        }

        public NotificationConfig(Models.Parameters[] parameters)
        {
            if (parameters != null)
            {
                // FirstOrDefault takes the first entry with a matching key, so a duplicate key is
                // ignored, and the ?. operator turns a missing key into null.
                var tempStart = parameters.FirstOrDefault(it => it.Clave == "startH")?.Value;
                var tempEnd = parameters.FirstOrDefault(it => it.Clave == "endH")?.Value;
                var tempTotal = parameters.FirstOrDefault(it => it.Clave == "totalH")?.Value;
                // The notifs and notifEnd entries are optional: a null value falls through to the
                // default handling further down.
                var tempActive = parameters.FirstOrDefault(it => it.Clave == "notifs")?.Value;
                var tempWeekday = parameters.FirstOrDefault(it => it.Clave == "weekdays")?.Value;
                string timeZone = parameters.FirstOrDefault(it => it.Clave == "timezone")?.Value;
                var tempNotifAdmin = parameters.FirstOrDefault(it => it.Clave == "notifadmin")?.Value;
                var tempNotifIdList = parameters.FirstOrDefault(it => it.Clave == "notifidlist")?.Value;
                var tempAddress = parameters.FirstOrDefault(it => it.Clave == "address")?.Value;
                var tempNotifEnd = parameters.FirstOrDefault(it => it.Clave == "notifEnd")?.Value;

                // The three time keys must hold non-blank text. The exception carries no message,
                // so the caller cannot tell which key failed.
                if (string.IsNullOrWhiteSpace(tempStart))
                {
                    throw new InvalidOperationException();
                }

                if (string.IsNullOrWhiteSpace(tempEnd))
                {
                    throw new InvalidOperationException();
                }

                if (string.IsNullOrWhiteSpace(tempTotal))
                {
                    throw new InvalidOperationException();
                }

                // An empty weekdays string passes this check and turns every day off.
                if (tempWeekday == null)
                {
                    throw new InvalidOperationException();
                }

                // Añadimos el notifEnd
                this.NotifEnd = (!String.IsNullOrEmpty(tempNotifEnd) && Int32.Parse(tempNotifEnd) > 0 ? Int32.Parse(tempNotifEnd) : 0);

                // Each time is read as a 24-hour clock value in the invariant culture, and only
                // its time of day is kept, so "07:30" gives 7 h 30 min. This also keeps totalH
                // below 24 hours. Malformed text throws FormatException.
                this.StartTime = DateTime.ParseExact(tempStart, "HH:mm", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                this.EndTime = DateTime.ParseExact(tempEnd, "HH:mm", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                this.TotalTime = DateTime.ParseExact(tempTotal, "HH:mm", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;

                // Only the exact string "t" turns notifications on; "T", "true" or a missing key
                // leave them off.
                this.IsActive = (tempActive == "t");

                // Weekdays are comma-separated integers in DayOfWeek numbering, where Sunday is 0
                // and Saturday is 6, and empty entries are dropped. For example, "1,2,3,4,5" turns
                // Monday to Friday on and the weekend off. A number outside 0–6 turns no day on,
                // and non-numeric text throws FormatException.
                var weekdays = tempWeekday.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(d => int.Parse(d));

                // The query is deferred, so each Contains call below splits and parses the string
                // again.
                this.Sunday = weekdays.Contains((int)DayOfWeek.Sunday);
                this.Monday = weekdays.Contains((int)DayOfWeek.Monday);
                this.Tuesday = weekdays.Contains((int)DayOfWeek.Tuesday);
                this.Wednesday = weekdays.Contains((int)DayOfWeek.Wednesday);
                this.Thursday = weekdays.Contains((int)DayOfWeek.Thursday);
                this.Friday = weekdays.Contains((int)DayOfWeek.Friday);
                this.Saturday = weekdays.Contains((int)DayOfWeek.Saturday);
            }
        }

        /// <summary>
        /// The array constructor keeps NotifEnd at zero or above, but the setter accepts any value.
        /// </summary>
        public int NotifEnd { get => notifEnd; set => notifEnd = value; }
        public TimeSpan StartTime { get => startTime; set => startTime = value; }
        public TimeSpan EndTime { get => endTime; set => endTime = value; }
        public TimeSpan TotalTime { get => totalTime; set => totalTime = value; }
        public bool IsActive { get; set; }
        /// <summary>
        /// There is one flag per weekday, set from the weekdays list; GetNextDayOfWeek skips any
        /// day whose flag is false.
        /// </summary>
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        /// <summary>
        /// True only when all seven day flags are set.
        /// </summary>
        public bool EveryDay => this.Monday && this.Tuesday && this.Wednesday && this.Thursday && this.Friday && this.Saturday && this.Sunday;

        /// <summary>
        /// Returns the given day if it is enabled. Otherwise it scans the following days in week
        /// order, wrapping from Sunday back to Monday, and returns the first enabled one. Example:
        /// with only Monday and Tuesday enabled, Friday scans Saturday and Sunday, then returns
        /// Monday.
        /// </summary>
        public DayOfWeek GetNextDayOfWeek(DayOfWeek currentDayOfWeek)
        {
            // Each case first checks the current day's own flag, and runs its chain of other days
            // only when that flag is off.
            switch (currentDayOfWeek)
            {
                // Monday's scan runs Tuesday through Sunday, so no wrap is needed.
                case DayOfWeek.Monday:
                    if (!this.Monday)
                    {
                        if (this.Tuesday)
                        {
                            return DayOfWeek.Tuesday;
                        }
                        else if (this.Wednesday)
                        {
                            return DayOfWeek.Wednesday;
                        }
                        else if (this.Thursday)
                        {
                            return DayOfWeek.Thursday;
                        }
                        else if (this.Friday)
                        {
                            return DayOfWeek.Friday;
                        }
                        else if (this.Saturday)
                        {
                            return DayOfWeek.Saturday;
                        }
                        else if (this.Sunday)
                        {
                            return DayOfWeek.Sunday;
                        }

                    }
                    // An enabled day, or a disabled day when no other day is enabled, leaves the
                    // switch here and reaches the final return.
                    break;
                case DayOfWeek.Tuesday:
                    if (!this.Tuesday)
                    {
                        if (this.Wednesday)
                        {
                            return DayOfWeek.Wednesday;
                        }
                        else if (this.Thursday)
                        {
                            return DayOfWeek.Thursday;
                        }
                        else if (this.Friday)
                        {
                            return DayOfWeek.Friday;
                        }
                        else if (this.Saturday)
                        {
                            return DayOfWeek.Saturday;
                        }
                        else if (this.Sunday)
                        {
                            return DayOfWeek.Sunday;
                        }
                        else if (this.Monday)
                        {
                            return DayOfWeek.Monday;
                        }

                    }
                    break;
                case DayOfWeek.Wednesday:
                    if (!this.Wednesday)
                    {
                        if (this.Thursday)
                        {
                            return DayOfWeek.Thursday;
                        }
                        else if (this.Friday)
                        {
                            return DayOfWeek.Friday;
                        }
                        else if (this.Saturday)
                        {
                            return DayOfWeek.Saturday;
                        }
                        else if (this.Sunday)
                        {
                            return DayOfWeek.Sunday;
                        }
                        else if (this.Monday)
                        {
                            return DayOfWeek.Monday;
                        }
                        else if (this.Tuesday)
                        {
                            return DayOfWeek.Tuesday;
                        }

                    }
                    break;
                case DayOfWeek.Thursday:
                    if (!this.Thursday)
                    {
                        if (this.Thursday)
                        {
                            return DayOfWeek.Thursday;
                        }
                        else if (this.Friday)
                        {
                            return DayOfWeek.Friday;
                        }
                        else if (this.Saturday)
                        {
                            return DayOfWeek.Saturday;
                        }
                        else if (this.Sunday)
                        {
                            return DayOfWeek.Sunday;
                        }
                        else if (this.Monday)
                        {
                            return DayOfWeek.Monday;
                        }
                        else if (this.Tuesday)
                        {
                            return DayOfWeek.Tuesday;
                        }
                        else if (this.Wednesday)
                        {
                            return DayOfWeek.Wednesday;
                        }
                    }
                    break;
                case DayOfWeek.Friday:
                    if (!this.Friday)
                    {
                        if (this.Saturday)
                        {
                            return DayOfWeek.Saturday;
                        }
                        else if (this.Sunday)
                        {
                            return DayOfWeek.Sunday;
                        }
                        else if (this.Monday)
                        {
                            return DayOfWeek.Monday;
                        }
                        else if (this.Tuesday)
                        {
                            return DayOfWeek.Tuesday;
                        }
                        else if (this.Wednesday)
                        {
                            return DayOfWeek.Wednesday;
                        }
                        else if (this.Thursday)
                        {
                            return DayOfWeek.Thursday;
                        }


                    }
                    break;
                // Saturday's scan wraps at once to Sunday, then continues from Monday onward.
                case DayOfWeek.Saturday:
                    if (!this.Saturday)
                    {
                        if (this.Sunday)
                        {
                            return DayOfWeek.Sunday;
                        }
                        else if (this.Monday)
                        {
                            return DayOfWeek.Monday;
                        }
                        else if (this.Tuesday)
                        {
                            return DayOfWeek.Tuesday;
                        }
                        else if (this.Wednesday)
                        {
                            return DayOfWeek.Wednesday;
                        }
                        else if (this.Thursday)
                        {
                            return DayOfWeek.Thursday;
                        }
                        else if (this.Friday)
                        {
                            return DayOfWeek.Friday;
                        }
                    }
                    break;
                // Sunday is the last day in this order, so its scan runs Monday through Saturday.
                case DayOfWeek.Sunday:
                    if (!this.Sunday)
                    {
                        if (this.Monday)
                        {
                            return DayOfWeek.Monday;
                        }
                        else if (this.Tuesday)
                        {
                            return DayOfWeek.Tuesday;
                        }
                        else if (this.Wednesday)
                        {
                            return DayOfWeek.Wednesday;
                        }
                        else if (this.Thursday)
                        {
                            return DayOfWeek.Thursday;
                        }
                        else if (this.Friday)
                        {
                            return DayOfWeek.Friday;
                        }
                        else if (this.Saturday)
                        {
                            return DayOfWeek.Saturday;
                        }
                    }
                    break;
            }

            // When no day is enabled at all, the current day comes back unchanged. The result
            // alone does not tell that case apart from an enabled day; the day flags do.
            return currentDayOfWeek;
        }
    }
}
