/*
 * Returns midnight of the given start weekday on or before a date. For a Wednesday with a Monday
 * start, (7+2)%7 gives 2 days back.
 */
using System;

namespace Torlelia.Dorlavan.Core
{
    public static class DateTimeHelper
    {
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff).Date;
        }
    }
}
