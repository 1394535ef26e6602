using System;

namespace FentaDex.TypeCasting
{
    public static class Date
    {
        public static bool IsDate(this string testString)
        {
            return DateTime.TryParse(testString, out var _);
        }

        public static DateTime ToDate(this string testString)
        {
            // Eight characters with no slash are split 2-2-4 into slash-separated parts before
            // parsing. How the first two parts are read depends on the current culture.
            if (testString.Length == 8 && !testString.Contains("/"))
            {
                testString = testString.Substring(0, 2) + "/" + testString.Substring(2, 2) + "/" + testString.Substring(4);

            }

            return DateTime.Parse(testString);
        }

        public static DateTime AddBusinessDays(DateTime date, int days)
        {
            if (days == 0) return date;

            // A weekend start moves to Monday, and that Monday counts as one of the days.
            if (date.DayOfWeek == DayOfWeek.Saturday)
            {
                date = date.AddDays(2);
                days -= 1;
            }
            else if (date.DayOfWeek == DayOfWeek.Sunday)
            {
                date = date.AddDays(1);
                days -= 1;
            }

            date = date.AddDays(days / 5 * 7);
            int extraDays = days % 5;

            // DayOfWeek numbers run from Sunday as 0, so passing 5 (Friday) means the remainder
            // crosses a weekend. For example, Thursday (4) plus 3 becomes 5 days, landing on
            // Tuesday.
            if ((int)date.DayOfWeek + extraDays > 5)
            {
                extraDays += 2;
            }

            return date.AddDays(extraDays);
        }

        public static int GetBusinessDays(DateTime startDate, DateTime endDate)
        {
            if (startDate.DayOfWeek == DayOfWeek.Saturday)
            {
                startDate = startDate.AddDays(2);
            }
            else if (startDate.DayOfWeek == DayOfWeek.Sunday)
            {
                startDate = startDate.AddDays(1);
            }

            if (endDate.DayOfWeek == DayOfWeek.Saturday)
            {
                endDate = endDate.AddDays(-1);
            }
            else if (endDate.DayOfWeek == DayOfWeek.Sunday)
            {
                endDate = endDate.AddDays(-2);
            }

            int daysDiff = (int)endDate.Subtract(startDate).TotalDays;
            int businessDays = (daysDiff / 7 * 5) + (daysDiff % 7);

            // A remainder that wraps past a weekend ends on an earlier weekday. For example,
            // Thursday to Tuesday gives 5 minus 2, which is 3.
            if (endDate.DayOfWeek < startDate.DayOfWeek)
            {
                return businessDays - 2;
            }
            else
            {
                return businessDays;
            }
        }

        private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime FromUnixTimestamp(this int unixTimestamp)
        {
            return _unixEpoch.AddSeconds(unixTimestamp);
        }

        public static int ToUnixTimestamp(this DateTime dateTime)
        {
            // Unspecified kind is treated as already UTC.
            if (dateTime.Kind == DateTimeKind.Local)
                dateTime = dateTime.ToUniversalTime();

            return (int)Math.Floor((dateTime - _unixEpoch).TotalSeconds);
        }
    }
}
