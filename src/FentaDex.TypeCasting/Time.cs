/*
 * Formats a TimeSpan's hours and minutes as 12-hour clock text with AM or PM. Days and seconds are
 * ignored.
 */
using System;

namespace FentaDex.TypeCasting
{
    public static class Time
    {
        public static string ConvertTimespanToString(this TimeSpan ts)
        {
            string timeString;
            // For example, 13:05 gives "1:05 PM", 12:30 gives "12:30 PM", and 0:07 gives "12:07
            // AM".
            if (ts.Hours > 12)
            {
                timeString = $"{ts.Hours - 12:#0}:{ts.Minutes:00} PM";
            }
            else if (ts.Hours == 12)
            {
                timeString = $"{ts.Hours:#0}:{ts.Minutes:00} PM";
            }
            else
            {
                timeString = string.Format("{0:#0}:{1:00} AM", ts.Hours == 0 ? 12 : ts.Hours, ts.Minutes);
            }

            return timeString;
        }
    }
}
