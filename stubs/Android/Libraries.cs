// Stand-ins for the Android parts of outside libraries: the schedule control
// (Com.Syncfusion.Schedule), the date and time pickers (Wdullaer.MaterialDateTimePicker), and the
// Android-only members of Xamarin.Essentials (Platform), MSAL (BrowserTabActivity,
// AuthenticationContinuationHelper) and Plugin.Permissions (PermissionsImplementation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Schedule.Enums;
using Java.Util;
using Calendar = Java.Util.Calendar;
using StandIn;

namespace Com.Syncfusion.Schedule.Enums
{
    public enum ScheduleView { DayView, WeekView, WorkWeek, MonthView, TimelineView }
}

namespace Com.Syncfusion.Schedule
{
    public class AppointmentMapping
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Subject { get; set; }
        public string Notes { get; set; }
        public string Color { get; set; }
    }

    public class LabelSettings
    {
        public string TimeFormat { get; set; }
    }

    public class DayViewSettings { public LabelSettings DayLabelSettings { get; } = new LabelSettings(); }
    public class WeekViewSettings { public LabelSettings WeekLabelSettings { get; } = new LabelSettings(); }
    public class WorkWeekViewSettings { public LabelSettings WorkWeekLabelSettings { get; } = new LabelSettings(); }

    public class ViewHeaderStyle
    {
        public int DateTextSize { get; set; }
    }

    public class AppointmentStyle
    {
        public int TextColor { get; set; }
        public Typeface TextStyle { get; set; } = Typeface.Default;
        public int TextSize { get; set; } = 12;
    }

    /// <summary>An item read through the appointment mapping; RecurrenceId carries the source item.</summary>
    public class ScheduleAppointment
    {
        public Calendar StartTime { get; set; }
        public Calendar EndTime { get; set; }
        public string Subject { get; set; }
        public string Notes { get; set; }
        public int Color { get; set; }
        public object RecurrenceId { get; set; }

        /// <summary>The view the app gave for it in AppointmentLoaded, if any.</summary>
        public View View { get; set; }
    }

    public class AppointmentLoadedEventArgs : EventArgs
    {
        public ScheduleAppointment Appointment { get; set; }
        public AppointmentStyle AppointmentStyle { get; set; }
        public View View { get; set; }
    }

    public class VisibleDatesChangedEventArgs : EventArgs
    {
        public IList<Calendar> VisibleDates { get; set; }
    }

    public class CellTappedEventArgs : EventArgs
    {
        public Calendar Calendar { get; set; }
        public object Appointment { get; set; }
    }

    /// <summary>
    /// The schedule's state: the view (day, week, work week, month), the visible dates around the
    /// selected date and the items read through the appointment mapping. A person's swipe to a date
    /// (MoveToDate), a tap on a free cell (TapCell) or on an appointment (TapAppointment) raise the
    /// events the control raises.
    /// </summary>
    public class SfSchedule : FrameLayout
    {
        ScheduleView view = ScheduleView.DayView;
        IEnumerable itemsSource;
        Calendar selectedDate;

        public SfSchedule(Context context) : base(context) { }

        public AppointmentMapping AppointmentMapping { get; set; }
        public Locale Locale { get; set; }
        public DayViewSettings DayViewSettings { get; } = new DayViewSettings();
        public WeekViewSettings WeekViewSettings { get; } = new WeekViewSettings();
        public WorkWeekViewSettings WorkWeekViewSettings { get; } = new WorkWeekViewSettings();
        public ViewHeaderStyle ViewHeaderStyle { get; set; }
        public int ViewHeaderHeight { get; set; }
        public AppointmentStyle AppointmentStyle { get; set; } = new AppointmentStyle();
        public IList<Calendar> VisibleDates { get; private set; } = new List<Calendar>();
        public IList<ScheduleAppointment> Appointments { get; private set; } = new List<ScheduleAppointment>();

        public event EventHandler<AppointmentLoadedEventArgs> AppointmentLoaded;
        public event EventHandler<VisibleDatesChangedEventArgs> VisibleDatesChanged;
        public event EventHandler<CellTappedEventArgs> CellTapped;

        public ScheduleView ScheduleView
        {
            get => view;
            set { view = value; UpdateVisibleDates(); }
        }

        public Calendar SelectedDate
        {
            get => selectedDate;
            set { selectedDate = value; UpdateVisibleDates(); }
        }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set { itemsSource = value; LoadAppointments(); }
        }

        public void MoveToDate(Calendar date) => SelectedDate = date;

        /// <summary>Visible dates follow the view and the selected date; the change is raised once the UI is free, as after a layout pass.</summary>
        void UpdateVisibleDates()
        {
            var day = ToDate(selectedDate ?? Calendar.Instance).Date;
            var monday = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
            var dates = view switch
            {
                ScheduleView.WeekView => Enumerable.Range(0, 7).Select(i => monday.AddDays(i)),
                ScheduleView.WorkWeek => Enumerable.Range(0, 5).Select(i => monday.AddDays(i)),
                ScheduleView.MonthView => Enumerable.Range(0, DateTime.DaysInMonth(day.Year, day.Month)).Select(i => new DateTime(day.Year, day.Month, 1).AddDays(i)),
                _ => new[] { day },
            };
            VisibleDates = dates.Select(ToCalendar).ToList();
            RaiseLayoutChange();
            var visible = VisibleDates;
            Device.Post(() => VisibleDatesChanged?.Invoke(this, new VisibleDatesChangedEventArgs { VisibleDates = visible }));
        }

        void LoadAppointments()
        {
            var mapping = AppointmentMapping ?? new AppointmentMapping();
            var appointments = new List<ScheduleAppointment>();
            foreach (var item in itemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                object Read(string name) => name == null ? null : item.GetType().GetProperty(name)?.GetValue(item);
                var appointment = new ScheduleAppointment
                {
                    StartTime = Read(mapping.StartTime) as Calendar,
                    EndTime = Read(mapping.EndTime) as Calendar,
                    Subject = Read(mapping.Subject) as string,
                    Notes = Read(mapping.Notes) as string,
                    Color = Read(mapping.Color) is int color ? color : 0,
                    RecurrenceId = item,
                };
                var args = new AppointmentLoadedEventArgs { Appointment = appointment, AppointmentStyle = AppointmentStyle };
                AppointmentLoaded?.Invoke(this, args);
                appointment.View = args.View;
                appointments.Add(appointment);
            }
            Appointments = appointments;
        }

        /// <summary>The appointments on the visible dates, by start time.</summary>
        public IList<ScheduleAppointment> VisibleAppointments
        {
            get
            {
                var days = VisibleDates.Select(d => ToDate(d).Date).ToHashSet();
                return Appointments.Where(a => a.StartTime != null && days.Contains(ToDate(a.StartTime).Date)).OrderBy(a => ToDate(a.StartTime)).ToList();
            }
        }

        /// <summary>A tap on a free cell at the selected date (and time), or the first visible date.</summary>
        public void TapCell() => CellTapped?.Invoke(this, new CellTappedEventArgs { Calendar = selectedDate?.Clone() ?? VisibleDates.FirstOrDefault()?.Clone() });

        public void TapAppointment(int index)
        {
            var appointment = VisibleAppointments[index];
            CellTapped?.Invoke(this, new CellTappedEventArgs { Calendar = appointment.StartTime.Clone(), Appointment = appointment.RecurrenceId });
        }

        public override string ToString()
            => $"{view} {string.Join(" ", VisibleDates.Select(d => ToDate(d).ToString("ddd yyyy-MM-dd", CultureInfo.InvariantCulture)).Take(1).Concat(VisibleDates.Count > 1 ? new[] { "- " + ToDate(VisibleDates.Last()).ToString("ddd yyyy-MM-dd", CultureInfo.InvariantCulture) } : new string[0]))}";

        public static DateTime ToDate(Calendar c)
            => new DateTime(c.Get(CalendarField.Year), c.Get(CalendarField.Month) + 1, c.Get(CalendarField.DayOfMonth), c.Get(CalendarField.HourOfDay), c.Get(CalendarField.Minute), c.Get(CalendarField.Second));

        public static Calendar ToCalendar(DateTime d)
        {
            var calendar = Calendar.Instance;
            calendar.Set(d.Year, d.Month - 1, d.Day, d.Hour, d.Minute, d.Second);
            return calendar;
        }
    }
}

namespace Wdullaer.MaterialDateTimePicker.Date
{
    /// <summary>Asks the phone's user for a date (yyyy-MM-dd); months count from 0 in the callback.</summary>
    public class DatePickerDialog : AndroidX.Fragment.App.DialogFragment
    {
        IOnDateSetListener listener;
        DateTime initial;

        public static DatePickerDialog NewInstance(IOnDateSetListener callback, int year, int monthOfYear, int dayOfMonth)
            => new DatePickerDialog { listener = callback, initial = new DateTime(year, monthOfYear + 1, dayOfMonth) };

        /// <summary>
        /// Unlike the library's picker, which shows a calendar dialog, the stub asks through
        /// Phone.Ask, and OnDateSet is posted only when the answer parses as yyyy-MM-dd, so
        /// "cancel" or any other text never calls the listener.
        /// </summary>
        public override async void Show(AndroidX.Fragment.App.FragmentManager manager, string tag)
        {
            base.Show(manager, tag);
            var answer = await Phone.Ask("date", $"Pick a date (yyyy-MM-dd), now {initial:yyyy-MM-dd}", "cancel");
            if (DateTime.TryParseExact(answer, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                Device.Post(() => listener.OnDateSet(this, date.Year, date.Month - 1, date.Day));
            }
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePickerDialog view, int year, int monthOfYear, int dayOfMonth);
        }
    }
}

namespace Wdullaer.MaterialDateTimePicker.Time
{
    /// <summary>Asks the phone's user for a time of day (HH:mm).</summary>
    public class TimePickerDialog : AndroidX.Fragment.App.DialogFragment
    {
        IOnTimeSetListener listener;
        TimeSpan initial;

        /// <summary>
        /// is24HourMode is ignored here, while the library uses it to choose a 12- or 24-hour
        /// clock; the answer is always read as hours:minutes, and the seconds handed to OnTimeSet
        /// are always 0.
        /// </summary>
        public static TimePickerDialog NewInstance(IOnTimeSetListener callback, int hourOfDay, int minute, bool is24HourMode)
            => new TimePickerDialog { listener = callback, initial = new TimeSpan(hourOfDay, minute, 0) };

        public override async void Show(AndroidX.Fragment.App.FragmentManager manager, string tag)
        {
            base.Show(manager, tag);
            var answer = await Phone.Ask("time", $"Pick a time (HH:mm), now {initial:hh\\:mm}", "cancel");
            if (TimeSpan.TryParseExact(answer, "h\\:mm", CultureInfo.InvariantCulture, out var time))
            {
                Device.Post(() => listener.OnTimeSet(this, time.Hours, time.Minutes, 0));
            }
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePickerDialog view, int hourOfDay, int minute, int second);
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>Essentials' Android hook: after Init(application) it follows the resumed activity.</summary>
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Application application) => application.RegisterActivityLifecycleCallbacks(new Tracker());

        /// <summary>
        /// The library's Init(activity, bundle) also starts following activities through the
        /// application's lifecycle callbacks; here it only records this activity, so
        /// CurrentActivity follows later activities only if Init(application) was called as well.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>
        /// Empty in this stub, while the library's method completes its pending permission requests
        /// from these results, so forwarding results here changes nothing.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        class Tracker : Application.IActivityLifecycleCallbacks
        {
            public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => CurrentActivity = activity;
            public void OnActivityResumed(Activity activity) => CurrentActivity = activity;
            public void OnActivityPaused(Activity activity) { }
            public void OnActivityDestroyed(Activity activity)
            {
                if (CurrentActivity == activity) CurrentActivity = null;
            }
        }
    }
}

namespace Microsoft.Identity.Client
{
    /// <summary>The activity that receives the browser's redirect; the sign-in page is a question on the phone here.</summary>
    public class BrowserTabActivity : Activity { }

    public static class AuthenticationContinuationHelper
    {
        /// <summary>Hands a browser result to a waiting sign-in; the stand-in's sign-in waits on the phone instead, so there is none.</summary>
        public static bool SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data) => false;
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>The stand-in's permission requests are answered through the phone, so no request waits here.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
