/*
 * Reads and writes calendar appointments through the REST client, with each call run through the
 * shared TryAsync. Day, week and month queries and inserts target the signed-in user when
 * personIID is null and the given person otherwise, passing the date split into year, month and
 * day; month queries drop the day. GetAppointmentFromJustNow builds on the day query to pick an
 * appointment that ended recently or ends soon.
 */
using MvvmCross;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public class CalendarDataService : BaseDataService, ICalendarDataService
    {
        public Task<Result<System.Collections.Generic.List<Appointment>>> GetDayAppointments(DateTime date, int? personIID = null)
        {
            if (!personIID.HasValue)
            {
                // The REST call is wrapped in a lambda so that TryAsync invokes it itself, rather
                // than receiving a call that has already started.
                return TryAsync(() => RestService.GetDayAppointments(date.Year, date.Month, date.Day));
            }
            else
            {
                return TryAsync(() => RestService.GetDayAppointments(date.Year, date.Month, date.Day, personIID.Value));
            }
        }

        public Task<Result<System.Collections.Generic.List<Appointment>>> GetWeekAppointments(DateTime date,
            int? personIID = null)
        {
            if (!personIID.HasValue)
            {
                return TryAsync(() => RestService.GetWeekAppointments(date.Year, date.Month, date.Day));
            }
            else
            {
                return TryAsync(() => RestService.GetWeekAppointments(date.Year, date.Month, date.Day, personIID.Value));
            }
        }

        public Task<Result<System.Collections.Generic.List<Appointment>>> GetMonthAppointments(DateTime date,
            int? personIID = null)
        {
            if (!personIID.HasValue)
            {
                return TryAsync(() => RestService.GetMonthAppointments(date.Year, date.Month));
            }
            else
            {
                return TryAsync(() => RestService.GetMonthAppointments(date.Year, date.Month, personIID.Value));
            }
        }

        public Task<Result> InsertAppointment(Appointment appointment, int? personIID = null)
        {
            if (!personIID.HasValue)
            {
                return TryAsync(() => RestService.InsertAppointment(appointment));
            }
            else
            {
                return TryAsync(() => RestService.InsertAppointment(appointment, personIID.Value));
            }
        }

        public Task<Result<System.Collections.Generic.List<Calendar>>> GetCalendars()
        {
            return TryAsync(() => RestService.GetCalendars());
        }

        public Task<Result> UpdateAppointment(Appointment appointment)
        {
            // The appointment's own Id selects the record to update, and no person-specific
            // variant is offered.
            return TryAsync(() =>
                RestService.UpdateAppointment(appointment.Id, appointment));
        }

        public Task<Result<Appointment>> GetAppointmentFromJustNow(int? personIID = null)
        {
            return TryAsync(async () =>
            {
                // Today's date, not the current time, selects the day; a failed day query is
                // passed on as this method's failure.
                var result = await GetDayAppointments(DateTime.Today, personIID);
                if (!result.Success)
                {
                    return Result<Appointment>.FailedResult(result);
                }

                // A day without appointments is a success with no data, not a failure.
                if (!result.Data.Any())
                {
                    return Result<Appointment>.SuccessResult();
                }

                int justNowThresholdMin = 20;

                var now = DateTime.Now;
                // Only EndDate is compared, inclusive within 20 minutes either side of now: at
                // 14:00 appointments ending 13:40 or 14:20 match, one ending 13:39 does not. The
                // first match in list order wins.
                var appointmentJustNow = result.Data.FirstOrDefault(
                    (a) => a.EndDate >= now.AddMinutes(-justNowThresholdMin) && a.EndDate <= now.AddMinutes(justNowThresholdMin));
                if (appointmentJustNow != null)
                {
                    return Result<Appointment>.SuccessResult(appointmentJustNow);
                }
                // Appointments exist today but none end inside the window, so this is success with
                // no data.
                return Result<Appointment>.SuccessResult();

            });
        }

    }
}
