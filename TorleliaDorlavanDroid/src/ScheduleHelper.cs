/*
 * Converts between Java Calendar and DateTime, adding one to the month going to DateTime and
 * subtracting one going back, since Calendar months count from 0. Seconds are the finest field
 * carried either way.
 */
using System;
using Java.Util;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Converts between the schedule's Java calendars (months from 0) and DateTime.
    /// </summary>
    public static class ScheduleHelper
    {
        public static DateTime ConvertToDateTime(Calendar calendar)
        {
            return new DateTime(calendar.Get(CalendarField.Year), calendar.Get(CalendarField.Month) + 1, calendar.Get(CalendarField.DayOfMonth),
                calendar.Get(CalendarField.HourOfDay), calendar.Get(CalendarField.Minute), calendar.Get(CalendarField.Second));
        }

        public static DateTime? ConvertToNullableDateTime(Calendar calendar)
        {
            // A null calendar gives null instead of failing in ConvertToDateTime.
            return calendar == null ? (DateTime?)null : ConvertToDateTime(calendar);
        }

        public static Calendar ConvertToCalendar(DateTime dateTime)
        {
            var calendar = Calendar.Instance;
            // Months shift back by one, so DateTime March (3) becomes Calendar month 2.
            calendar.Set(dateTime.Year, dateTime.Month - 1, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
            return calendar;
        }
    }
}
