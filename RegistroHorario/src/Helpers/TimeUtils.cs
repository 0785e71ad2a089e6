/*
 * Static helpers for Unix-millisecond timestamps, and for formatting TimeSpan durations as
 * hour:minute(:second) text whose hours keep counting past one day.
 */
using System;

namespace RegistroHorario.Helpers
{
    public static class TimeUtils
    {
        public static readonly DateTime unixStartDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Uses the same epoch arithmetic as the JSON converter, then converts the result to the
        /// device's local time; FromEpochTimeUTC below keeps it in UTC.
        /// </summary>
        public static DateTime FromEpochTime(long unixTime) =>
            unixStartDate.AddMilliseconds(unixTime).ToLocalTime();

        public static DateTime FromEpochTimeUTC(long unixTime) =>
            unixStartDate.AddMilliseconds(unixTime);

        public static long CurrentTimeMillis => (long)(DateTime.UtcNow - unixStartDate).TotalMilliseconds;

        public static long ToMillis(this DateTime date) => (long)(date.ToUniversalTime() - unixStartDate).TotalMilliseconds;

        public static string ToWTAString(this TimeSpan timeSpan)
        {
            // Past one day the hh format would wrap, so total hours are printed instead: 1 day, 2
            // h, 5 min, 9 s gives 26:05:09.
            if (timeSpan.Days > 0)
                return $"{(int)timeSpan.TotalHours}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";

            return timeSpan.ToString(@"hh\:mm\:ss");
        }
        public static string ToShortWTAString(this TimeSpan timeSpan)
        {
            // Same rule without seconds: 30 h 7 min gives 30:07.
            if (timeSpan.Days > 0)
                return $"{(int)timeSpan.TotalHours}:{timeSpan.Minutes:00}";

            return timeSpan.ToString(@"hh\:mm");
        }
    }
}
