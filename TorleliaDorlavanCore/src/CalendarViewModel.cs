/*
 * Shows the appointments of one chosen calendar and loads them one month at a time. The view
 * reports the dates it shows through UpdateVisibleDates. That method queues load requests for
 * months not yet present and unload requests for loaded months far from the view. Once the load
 * requests are queued, RefreshCommand drains the queue, fetches each month from
 * ICalendarDataService and republishes Appointments. The queue, the month lists and both
 * appointment collections change under _queueLock, and a clear counter lets fetches that overlap a
 * calendar switch or a reload be dropped. GetViewAppointments then cuts the published appointments
 * down to a day, week or month span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core.Helpers;
using System.Collections.Concurrent;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;

namespace Torlelia.Dorlavan.Core
{
    public class CalendarViewModel : BaseRefreshableViewModel
    {
        /// <summary>
        /// Set by the add and edit callbacks; OnViewShow checks it to reload every visible month
        /// when the view comes back, then resets it.
        /// </summary>
        bool inEditMode;
        public IMvxAsyncCommand SelectTherapistCommand { get; }
        public IMvxAsyncCommand AddNewAppointmentCommand { get; }

        IMvxNavigationService _navigationService;

        List<Calendar> _calendars;
        Calendar _selectedCalendar;

        public Action<string, string> CustomAlertAction { get; set; }

        public MvxObservableCollection<Appointment> Appointments { get; }

        /// <summary>
        /// Working set of appointments for all loaded months; Appointments is replaced from it
        /// after each load or unload, always under _queueLock.
        /// </summary>
        MvxObservableCollection<Appointment> _loadedAppointments = new MvxObservableCollection<Appointment>();
        /// <summary>
        /// Pending month requests, where Load true fetches a month and false drops it; filled from
        /// background tasks and drained by RefreshCommandImplementation.
        /// </summary>
        ConcurrentQueue<LoadDatesTask> _dateTaskQueue = new ConcurrentQueue<LoadDatesTask>();
        object _queueLock = new object();
        /// <summary>
        /// Months whose appointments are in _loadedAppointments.
        /// </summary>
        List<DateMonth> _loadedDateMonths = new List<DateMonth>();
        /// <summary>
        /// Months dequeued and still being fetched, so DateMonthIsLoaded does not queue them a
        /// second time.
        /// </summary>
        List<DateMonth> _loadingDateMonths = new List<DateMonth>();
        // Counts the clears, so a month fetched before the last one is not added.
        int _clearCount;

        /// <summary>
        /// Dates last passed by the view, reused when UpdateVisibleDates is called without dates,
        /// as after a calendar switch.
        /// </summary>
        List<DateTime> _previousVisibleDates;

        public CalendarViewModel(IMvxNavigationService navigationService)
        {
            Title = "Agenda";
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));

            Appointments = new MvxObservableCollection<Appointment>();
            SelectTherapistCommand = new MvxAsyncCommand(SelectTherapistAgenda);
            AddNewAppointmentCommand = new MvxAsyncCommand(AddNewAppointment);
        }

        public DateTime? SelectedDate { get; set; }

        public Calendar SelectedCalendar
        {
            get { return _selectedCalendar; }
            set { SetProperty(ref _selectedCalendar, value); }
        }

        protected override bool IsRootViewModel => true;

        /// <summary>
        /// Picks the calendar flagged as the current user's, or null if none is; no appointments
        /// are loaded until the view reports its dates.
        /// </summary>
        public override async Task Initialize()
        {
            var api = Mvx.IoCProvider.Resolve<ICalendarDataService>();
            var calendarsResult = await api.GetCalendars();
            var calendars = await HandleResult(calendarsResult);
            if (calendars != null)
            {
                _calendars = calendars;
                _selectedCalendar = calendars.FirstOrDefault(c => c.IsCurrentUser);
                RaisePropertyChanged(() => SelectedCalendar);
            }

            await base.Initialize();
        }

        public override async void OnViewShow()
        {
            base.OnViewShow();

            // Coming back from adding or editing: all months are cleared and the last visible
            // dates are queued again, so the change shows.
            if (inEditMode)
            {
                inEditMode = false;
                ClearAllAppointmentData();
                UpdateVisibleDates();
            }
        }

        /// <summary>
        /// Keeps looping until the queue is empty, so requests queued while a fetch is awaited are
        /// handled in the same run.
        /// </summary>
        public override async Task RefreshCommandImplementation()
        {
            while (_dateTaskQueue.Count > 0)
            {
                LoadDatesTask task = null;
                var clearCount = 0;

                // The clear count is read together with the dequeue, so a clear made during the
                // fetch is detected once the fetch returns.
                lock (_queueLock)
                {
                    clearCount = _clearCount;
                    if (_dateTaskQueue.TryDequeue(out task))
                        if (task.Load)
                            _loadingDateMonths.Add(task.Date);
                }

                if (task != null)
                {
                    var date = task.Date;
                    if (task.Load)
                    {
                        // The fetch runs outside the lock, so GetViewAppointments and the queue
                        // checks are not held up while it is awaited.
                        var result = await Mvx.IoCProvider.Resolve<ICalendarDataService>().GetMonthAppointments(date.AsDateTime, SelectedCalendar?.PersonIID);
                        lock (_queueLock)
                        {
                            // A month fetched before a clear (e.g. of another person's calendar)
                            // is dropped; a failed month is no longer loading, so a later request
                            // fetches it again.
                            if (clearCount == _clearCount)
                            {
                                _loadingDateMonths.Remove(task.Date);
                                if (result.Success)
                                {
                                    // Of the fetched appointments, only those whose start month
                                    // number matches the requested month are kept.
                                    var appointmentList = result.Data.Where(m => m.StartDate.Month == date.Month).ToList();

                                    _loadedAppointments.AddRange(appointmentList);
                                    _loadedDateMonths.Add(date);
                                    Appointments.ReplaceWith(_loadedAppointments);
                                }
                            }
                        }
                    }
                    else
                    {
                        lock (_queueLock)
                        {
                            // Unloading matches on month number only, so every loaded appointment
                            // with that month number is removed, whatever its year.
                            var appointmentList = _loadedAppointments.Where(m => m.StartDate.Month == date.Month).ToList();

                            _loadedAppointments.RemoveItems(appointmentList);
                            _loadedDateMonths.Remove(date);
                            Appointments.ReplaceWith(_loadedAppointments);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does not touch the queue; months already in flight are dropped when they arrive and may
        /// be asked for again.
        /// </summary>
        void ClearAllAppointmentData()
        {
            lock (_queueLock)
            {
                _loadedAppointments.Clear();
                _loadedDateMonths.Clear();
                _loadingDateMonths.Clear();
                // Every fetch whose count was taken before this increment is discarded when it
                // returns.
                _clearCount++;
                Appointments.Clear();
            }
        }

        Task SelectTherapistAgenda()
        {
            // With no calendars loaded, nothing is shown.
            if (_calendars != null && _calendars.Count > 0)
            {
                var actionSheetConfig = new ActionSheetConfig
                {
                    Title = "Selecteer een agenda",
                    Cancel = new ActionSheetOption("Annuleren"),
                    Options = _calendars.Select(c => new ActionSheetOption(c.Name, () =>
                    {
                        SelectedCalendar = c;
                        // Switching calendars drops every month and refetches the visible ones for
                        // the new person.
                        ResetData();
                    }, "ic_therapist")).ToList()
                };

                UserDialogs.Instance.ActionSheet(actionSheetConfig);
            }
            return Task.CompletedTask;
        }

        public async Task AddNewAppointment()
        {
            var newAppointmentDate = SelectedDate ?? DateTime.Today;
            // A time of exactly midnight counts as no time picked and gets the current time of
            // day: a day selected with no time, tapped at 14:30, becomes that day at 14:30. Any
            // other time is kept.
            if(newAppointmentDate == newAppointmentDate.Date)
            {
                newAppointmentDate = newAppointmentDate.Date.Add(DateTime.Now - DateTime.Today);
            }
            await this.ShowNewAppointmentView(newAppointmentDate, 
                () => 
                        {
                        Analytics.TrackEvent("Event_Calendar_AddAppointment");
                        inEditMode = true;
                        }, calendar: SelectedCalendar); 
        }

        public async Task SelectAppointmentAction(Appointment a)
        {
            await this.ExecuteAppointmentSelectedAction(a, 
                () =>
                {
                    Analytics.TrackEvent("Event_Calendar_EditAppointment");
                    inEditMode = true;
                }, customAlertAction: CustomAlertAction);
        }

        void ResetData()
        {
            ClearAllAppointmentData();
            UpdateVisibleDates();
        }

        public void UpdateVisibleDates(List<DateTime> dates = null)
        {
            if (dates == null)
            {
                if (_previousVisibleDates == null)
                    return;
                else
                    dates = _previousVisibleDates;
            }
            else
                _previousVisibleDates = dates;

            // Dates are grouped by month number, and each group yields the month of its first
            // date; two weeks spanning a month boundary give two months.
            var months = dates.GroupBy(d => d.Month).Select(d => new DateMonth(d.First()));

            // When the load requests are queued, RefreshCommand runs and drains the queue.
            Sharpnado.Tasks.TaskMonitor.Create(EnqueueLoadDatesTask(months.ToList()), null, null, (t) => { RefreshCommand.Execute(); });

            // The kept window runs from two months before the earliest visible month to two months
            // after the latest. Visible March and April give the first of January to the first of
            // June. With no dates, both bounds are DateTime.MinValue.
            var keepWindowStart = months.Select(d => d.AsDateTime.AddMonths(-2)).OrderBy(d => d).FirstOrDefault();
            var keepWindowEnd = months.Select(d => d.AsDateTime.AddMonths(2)).OrderBy(d => d).LastOrDefault();

            lock (_queueLock)
            {
                // The bounds themselves are removed: for the window above, January and June are
                // unloaded and February to May are kept. With an empty date list, every loaded
                // month is removed. The requests wait for the next refresh.
                var removableDateMonths = _loadedDateMonths.Where(m => m.AsDateTime <= keepWindowStart || m.AsDateTime >= keepWindowEnd).ToList();
                Sharpnado.Tasks.TaskMonitor.Create(EnqueueLoadDatesTask(removableDateMonths, false));
            }
        }

        Task EnqueueLoadDatesTask(List<DateMonth> dates, bool load = true)
        {
            return Task.Run(() =>
            {
                // Load requests skip months already queued, loaded or being fetched; unload
                // requests are queued without a check.
                foreach (var date in dates)
                {
                    if (load && DateMonthIsLoaded(date))
                        continue;

                    _dateTaskQueue.Enqueue(new LoadDatesTask { Date = date, Load = load });
                }
            });
        }

        bool DateMonthIsLoaded(DateMonth date)
        {
            // A month counts as present if queued for loading, already loaded, or currently being
            // fetched; the lists are read under the lock that guards their changes.
            lock (_queueLock)
                return _dateTaskQueue.Any(d => d.Load && d.Date.Equals(date)) ||
                    _loadedDateMonths.Any(d => d.Equals(date)) ||
                    _loadingDateMonths.Any(d => d.Equals(date));
        }

        public List<Appointment> GetViewAppointments(DateTime selectedDate, SchedulerView schedulerView)
        {
            DateTime start, end;

            // Stored so AddNewAppointment starts from the date being viewed.
            SelectedDate = selectedDate;
            
            switch (schedulerView) 
            {
                case SchedulerView.Day:
                    start = selectedDate.Date;
                    end = selectedDate.Date.AddDays(1);
                    break;

                case SchedulerView.Week:
                    start = DateTimeHelper.StartOfWeek(selectedDate, DayOfWeek.Monday);
                    end = start.AddDays(7);
                    break;

                case SchedulerView.Month:
                    var startOfMonth = new DateTime(selectedDate.Year, selectedDate.Month, 1);
                    // The month view adds 14 days on each side of the month. Because the end test
                    // below is <=, an appointment starting exactly at end is included.
                    start = startOfMonth.AddDays(-14);
                    end = startOfMonth.AddMonths(1).AddDays(14);
                    break;

                default:
                    start = selectedDate.Date;
                    end = selectedDate.Date.AddDays(1);
                    break;
            }

            lock (_queueLock)
            {
                // Read under the lock, because refreshes replace Appointments under the same lock.
                return Appointments.Where(a => a.StartDate >= start && a.StartDate <= end).ToList();
            }
        }

        public enum SchedulerView
        {
            Day,
            Week,
            Month
        }

        class LoadDatesTask
        {
            public DateMonth Date { get; set; }
            public bool Load { get; set; }
        }

        /// <summary>
        /// Compares year and month only; Equals lets List.Remove and the Any checks match months by
        /// value.
        /// </summary>
        struct DateMonth : IEquatable<DateMonth>
        {
            public DateMonth(DateTime date)
            {
                Year = date.Year;
                Month = date.Month;
            }

            public int Year { get; set; }
            public int Month { get; set; }

            public DateTime AsDateTime => new DateTime(Year, Month, 1);

            public bool Equals(DateMonth other)
            {
                return other.Year == Year && other.Month == Month;
            }
        }
    }
}
