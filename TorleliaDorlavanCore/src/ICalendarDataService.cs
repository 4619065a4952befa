/*
 * Awaitable calendar operations. These load appointments for the day, week or month around a date,
 * insert or update one, list calendars, or fetch a recent one. Most accept an optional personIID,
 * and every result arrives wrapped in a Result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Torlelia.Dorlavan.Core
{
    public interface ICalendarDataService
    {
        Task<Result<List<Appointment>>> GetDayAppointments(DateTime date, int? personIID = null);
        Task<Result<List<Appointment>>> GetWeekAppointments(DateTime date, int? personIID = null);
        Task<Result<List<Appointment>>> GetMonthAppointments(DateTime date, int? personIID = null);
        Task<Result> InsertAppointment(Appointment appointment, int? personIID = null);
        Task<Result> UpdateAppointment(Appointment appointment);
        Task<Result<List<Calendar>>> GetCalendars();
        Task<Result<Appointment>> GetAppointmentFromJustNow(int? personIID = null);
    }
}
