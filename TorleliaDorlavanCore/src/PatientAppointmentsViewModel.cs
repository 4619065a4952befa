/*
 * Shows one patient's appointments as a flat list of date headers, each followed by that day's
 * appointments, with a text filter on the description. Prepare stores the argument as
 * CurrentPatient, which the refresh needs. A refresh loads _list and filters without reloading. A
 * filter change filters with reloading, which refreshes first when the list is null or empty.
 */
using MvvmCross.Commands;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;

namespace Torlelia.Dorlavan.Core
{
    public class PatientAppointmentsViewModel : BaseRefreshableViewModelWithArgument<Patient>
    {
        private Patient _currentPatient;
        private List<Appointment> _list;
        private List<Appointment> _listWithFilter;
        private string _filter = string.Empty;
        /// <summary>
        /// A mixed list of HeaderItem and Appointment objects, in the order the view shows them.
        /// </summary>
        private List<object> _flatGroupedList;

        public PatientAppointmentsViewModel()
        {
            Title = "Patiënt Afspraken";
        }

        public override void Prepare(Patient parameter)
        {
            base.Prepare(parameter);
            CurrentPatient = Argument;
        }

        public Patient CurrentPatient
        {
            get => _currentPatient;
            set => SetProperty(ref _currentPatient, value);
        }

        public string Filter
        {
            get => _filter;
            set
            {
                if (SetProperty(ref _filter, value))
                {
                    ApplyFilter();
                }
            }
        }

        public List<object> FlatGroupedList
        {
            get => _flatGroupedList;
            private set => SetProperty(ref _flatGroupedList, value);
        }

        public override async Task RefreshCommandImplementation()
        {
            // The view is emptied while loading. Because of ConfigureAwait(false), the rest may
            // run off the UI thread, which is why GenerateGroupedList sets the list through
            // InvokeOnMainThread.
            FlatGroupedList = null;

            _list = await Mvx.Resolve<IPatientDataService>().GetPatientAppointments(CurrentPatient, CurrentPatient.EpisodeId).GetDataOnSuccess().ConfigureAwait(false);

            // Passing false stops ApplyFilter from starting another refresh when the load returned
            // an empty list.
            ApplyFilter(false);
        }

        // Generate the grouped list (sorted by date)
        private void GenerateGroupedList()
        {
            if (_listWithFilter == null)
            {
                return;
            }

            List<object> newGroupedList = new List<object>();

            // GroupBy keeps days in the order they first appear and keeps each day's appointments
            // in their order. Example: day A 09:00, day A 14:00 and day B 10:00 give header A, two
            // appointments, header B, one appointment.
            foreach (var dayGroup in _listWithFilter.GroupBy(l => l.StartDate.Date))
            {
                // Add divider with date
                newGroupedList.Add(new HeaderItem(dayGroup.Key.ToString("ddd dd MMM yyyy")));

                // Add the executions
                newGroupedList.AddRange(dayGroup);
            }

            InvokeOnMainThread(() =>
            {
                FlatGroupedList = newGroupedList;
            });
        }

        // Apply the filter to the list
        private async void ApplyFilter(bool reloadIfNeeded = true)
        {
            if (reloadIfNeeded)
            {
                // An empty list also triggers a refresh, so changing the filter retries the load
                // whenever nothing was loaded.
                if (_list == null || _list.Count == 0)
                {
                    await RefreshCommand.ExecuteAsync(null);
                }
            }

            // If no items, set empty list and exit without generating
            if (_list == null)
            {
                _listWithFilter = null;
                return;
            }

            // Set the filter
            var filter = _filter.ToLower();

            // Apply the filter
            if (string.IsNullOrEmpty(filter))
            {
                _listWithFilter = _list;
            }
            else
            {
                // Both sides are lower-cased, so matching ignores case, and appointments without a
                // description never match a non-empty filter. Example: the filter "Check" matches
                // "Follow-up check".
                _listWithFilter = _list.Where(s => !string.IsNullOrEmpty(s.Description) && s.Description.ToLower().Contains(filter)).ToList();
            }

            GenerateGroupedList();
        }

        public IMvxCommand AddNewAppointmentCommand => new MvxCommand(async () =>
        {
            Analytics.TrackEvent("Event_Patient_AddAppointment");

            var cal = await ResolveCurrentCalendar();
            await this.ShowNewAppointmentView(DateTime.Now, null, CurrentPatient, cal);
        });

        /// <summary>
        /// Resolve the current calendar of the user
        /// </summary>
        private async Task<Calendar> ResolveCurrentCalendar()
        {
            // Returns the calendar flagged as the current user's, or null when the lookup fails or
            // no calendar is flagged; that null is passed on to the new-appointment view.
            Result<List<Calendar>> calResult = await Mvx.IoCProvider.Resolve<ICalendarDataService>().GetCalendars();
            var calendars = await HandleResult(calResult, null);

            if (calendars != null)
            {
                return calendars.FirstOrDefault(c => c.IsCurrentUser);
            }

            return null;
        }

        public Action<string, string> CustomAlertAction { get; set; }

        public IMvxAsyncCommand<object> SelectAppointmentCommand
        {
            get
            {
                // Only Appointment items act; a tapped HeaderItem matches no pattern and is
                // ignored.
                return new MvxAsyncCommand<object>(async (o, t) =>
                {
                    if (o is Appointment appointment)
                    {
                        await this.ExecuteSimpleAppointmentSelectedAction(appointment, () =>
                        {
                            Analytics.TrackEvent("Event_Calendar_EditAppointment");
                        }, CustomAlertAction);
                    }
                });
            }
        }

        public override void OnViewShow()
        {
            base.OnViewShow();

            // Load the appointments
            RefreshCommand.Execute();
        }
    }
}
