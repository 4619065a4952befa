/*
 * Shows the calendar view model's appointments in a scheduler with day, week and month tabs, built
 * into the layout's container when the view is created. Taps, visible date changes and tab
 * switches go to the view model or to the scheduler's view mode, and RefreshSchedulerView rebuilds
 * ItemsSource from the appointments around the middle visible date. Each appointment is drawn as a
 * text view, with a location colour strip when it has one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Widget;
using Android.Views;
using AndroidX.Fragment.App;
using Com.Syncfusion.Schedule;
using Com.Syncfusion.Schedule.Enums;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Core.Helpers;
using Xamarin.Essentials;
using Android.Graphics;
using Google.Android.Material.Tabs;
using Microsoft.AppCenter.Crashes;

namespace Torlelia.Dorlavan.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Android.Runtime.Register("torlelia.dorlavan.droid.fragments.CalendarView")]
    public class CalendarView : BaseContentFragment<CalendarViewModel>
    {
        private SfSchedule _schedule;
        private TabLayout _tabs;

        private TabLayout.Tab _dayTab;
        private TabLayout.Tab _weekTab;
        private TabLayout.Tab _monthTab;

        protected override int FragmentId => Resource.Layout.fragment_calendar;

        /// <summary>
        /// Time of the last scheduler layout change; RefreshSchedulerView waits until it is at
        /// least 50 ms old before assigning items.
        /// </summary>
        private DateTime _scrollTimeStamp = DateTime.Now;

        /// <summary>
        /// Counts refresh calls; each call keeps its own number and assigns items only if no later
        /// call has started.
        /// </summary>
        private int _refreshCount;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            LinearLayout container = view?.FindViewById<LinearLayout>(Resource.Id.container);
            _tabs = view?.FindViewById<TabLayout>(Resource.Id.tabs);
            
            if(container != null && _tabs != null)
            {
                _schedule = new SfSchedule(Context);
                // These strings name AppointmentView properties, so renaming one of those
                // properties breaks the mapping.
                _schedule.AppointmentMapping = new AppointmentMapping()
                {
                    StartTime = "StartDate",
                    EndTime = "EndDate",
                    Subject = "TitleString",
                    Notes = "Description",
                    Color = "Color"
                };
                _schedule.Locale = new Java.Util.Locale("NL");
                _schedule.DayViewSettings.DayLabelSettings.TimeFormat = "HH:mm";
                _schedule.ViewHeaderStyle = new ViewHeaderStyle()
                {
                    DateTextSize = 13
                };
                _schedule.ViewHeaderHeight = 65;
                _schedule.WeekViewSettings.WeekLabelSettings.TimeFormat = "HH:mm";
                _schedule.WorkWeekViewSettings.WorkWeekLabelSettings.TimeFormat = "HH:mm";
                _schedule.AppointmentStyle = new AppointmentStyle();
                _schedule.AppointmentStyle.TextColor = Settings.CalendarItemTextColor == Settings.CalendarItemTextColorType.Dark ? StyleHelper.TextDroidColorDark.ToArgb() : StyleHelper.TextDroidColorLight.ToArgb();
                _schedule.ScheduleView = ScheduleView.DayView;
                _schedule.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                _schedule.AppointmentLoaded += _schedule_AppointmentLoaded;
                container.AddView(_schedule);
                _schedule.VisibleDatesChanged += _schedule_VisibleDatesChanged;
                _schedule.LayoutChange += _schedule_LayoutChange;
                _schedule.CellTapped += _schedule_CellTapped;
                _dayTab = _tabs.NewTab().SetText("Dag");
                _weekTab = _tabs.NewTab().SetText("Week");
                _monthTab = _tabs.NewTab().SetText("Maand");
                // The day tab is selected as it is added, before Tabs_TabSelected is attached, so
                // that selection triggers nothing; the scheduler is already in DayView from above.
                _tabs.AddTab(_dayTab, true);
                _tabs.AddTab(_weekTab);
                _tabs.AddTab(_monthTab);
                // Detaching first keeps the handler from being attached twice if this runs again
                // for the same tabs.
                _tabs.TabSelected -= Tabs_TabSelected;
                _tabs.TabSelected += Tabs_TabSelected;

                // The callback is set before RefreshCommand runs so it is already in place when
                // the command runs.
                ViewModel.RefreshFinished = RefreshSchedulerView;
                ViewModel.RefreshCommand.Execute();
            }
            base.OnViewCreated(view, savedInstanceState);
        }

        private void _schedule_AppointmentLoaded(object sender, AppointmentLoadedEventArgs e)
        {
            if (e.Appointment == null)
            {
                return;
            }
            
            // The text view takes its colour, typeface and size from the scheduler's appointment
            // style and its background from the appointment's colour.
            var textView = new TextView(Context);
            textView.SetTextColor(new Android.Graphics.Color(e.AppointmentStyle.TextColor));
            textView.SetBackgroundColor(new Android.Graphics.Color(e.Appointment.Color));
            textView.Typeface = e.AppointmentStyle.TextStyle;
            textView.TextSize = (float)e.AppointmentStyle.TextSize;
            textView.Text = e.Appointment.Subject;
            
            // When RecurrenceId holds an AppointmentView with a location colour, the text sits
            // beside a 5 dp strip in that colour, both inside a horizontal layout with the
            // appointment's background.
            if (e.Appointment.RecurrenceId is AppointmentView appointmentView)
            {
                if (!string.IsNullOrEmpty(appointmentView.Appointment?.LocationColor))
                {
                    LinearLayout containerLayout = new LinearLayout(Context);
                    containerLayout.Orientation = Orientation.Horizontal;
                    containerLayout.SetBackgroundColor(new Android.Graphics.Color(e.Appointment.Color));
                    LinearLayout locationLayout = new LinearLayout(Context);
                    locationLayout.LayoutParameters = new ViewGroup.LayoutParams(ScaleHelper.Instance.DpToPx(5), ViewGroup.LayoutParams.MatchParent);
                    locationLayout.SetBackgroundColor(new Android.Graphics.Color(StyleHelper.TryParseDorlavanColor(appointmentView.Appointment?.LocationColor).ToArgb()));
                    containerLayout.AddView(locationLayout);
                    containerLayout.AddView(textView);
                    e.View = containerLayout;

                    return;
                }
            }
            
            // Any other case, including a null or empty location colour, shows the plain text
            // view.
            e.View = textView;
        }

        private void _schedule_CellTapped(object sender, CellTappedEventArgs e)
        {
            // The tapped date is stored on every tap, before deciding what the tap does.
            ViewModel.SelectedDate = ScheduleHelper.ConvertToNullableDateTime(e.Calendar);
            if (e.Appointment is AppointmentView appointmentView)
            {
                ViewModel.SelectAppointmentAction(appointmentView.Appointment);
            }
            else
            {
                // An empty cell in month view opens that day in day view; selecting the day tab
                // also fires Tabs_TabSelected, which sets DayView again. In day and week views an
                // empty cell starts a new appointment, and the command's task is not awaited.
                if(_schedule.ScheduleView == ScheduleView.MonthView)
                {
                    _schedule.SelectedDate = e.Calendar;
                    _schedule.ScheduleView = ScheduleView.DayView;
                    _dayTab.Select();
                }
                else
                {
                    ViewModel.AddNewAppointmentCommand.ExecuteAsync();
                }
            }
        }

        private void _schedule_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            // Each layout change restarts the 50 ms wait in RefreshSchedulerView.
            _scrollTimeStamp = DateTime.Now;
        }

        private void _schedule_VisibleDatesChanged(object sender, VisibleDatesChangedEventArgs e)
        {
            // Dates are cut to their date part; a null list leaves the view model's visible dates
            // unchanged.
            List<DateTime> visibleDates = e.VisibleDates?.Select(d => ScheduleHelper.ConvertToDateTime(d).Date).ToList();
            if(visibleDates != null)
            {
                ViewModel.UpdateVisibleDates(visibleDates);
            }
        }

        private void Tabs_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            try
            {
                if (e.Tab == _dayTab)
                {
                    _schedule.ScheduleView = ScheduleView.DayView;
                }
                if (e.Tab == _weekTab)
                {
                    // The week tab shows a full week or a work week depending on
                    // Settings.WeekView.
                    _schedule.ScheduleView = Settings.WeekView == Settings.WeekViewType.Week ? ScheduleView.WeekView : ScheduleView.WorkWeek;
                }
                if (e.Tab == _monthTab)
                {
                    _schedule.ScheduleView = ScheduleView.MonthView;
                }
            }
            catch(Exception ex)
            {
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Titles depend on orientation, landscape using TitleString and portrait
            // ShortTitleString, so the items are rebuilt after a configuration change.
            RefreshSchedulerView();
        }

        private bool IsOrientationLandscape => Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape;

        /// <summary>
        /// Builds the items away from the main thread and assigns them on the main thread once
        /// scrolling has paused; items of a refresh that a later one overtook are dropped.
        /// </summary>
        public async void RefreshSchedulerView()
        {
            // Example: calls 1 and 2 overlap and call 1 finishes last; it finds _refreshCount at 2
            // and leaves the items of call 2 in place.
            var refresh = System.Threading.Interlocked.Increment(ref _refreshCount);
            try
            {
                var items = await Task.Run(() =>
                {
                    CalendarViewModel.SchedulerView currentView = CalendarViewModel.SchedulerView.Day;
                    if (_schedule.ScheduleView == ScheduleView.MonthView)
                    {
                        currentView = CalendarViewModel.SchedulerView.Month;
                    }
                    if (_schedule.ScheduleView == ScheduleView.WeekView || _schedule.ScheduleView == ScheduleView.WorkWeek)
                    {
                        currentView = CalendarViewModel.SchedulerView.Week;
                    }
                    
                    // The middle date is the visible date at index Count / 2; with seven visible
                    // dates, Skip(3) yields the fourth.
                    DateTime middleDate = ScheduleHelper.ConvertToDateTime(_schedule.VisibleDates.Skip(_schedule.VisibleDates.Count / 2).FirstOrDefault());
                    var viewAppointments = ViewModel.GetViewAppointments(middleDate, currentView);
                    if (viewAppointments == null)
                    {
                        return null;
                    }
                    // Select is deferred, so each AppointmentView, including the orientation check
                    // for its title, is built when ItemsSource is enumerated rather than inside
                    // Task.Run.
                    IEnumerable<AppointmentView> appointmentViews = viewAppointments.Select(a => new AppointmentView()
                    {
                        Appointment = a,
                        StartDate = ScheduleHelper.ConvertToCalendar(a.StartDate),
                        EndDate = ScheduleHelper.ConvertToCalendar(a.EndDate),
                        TitleString = IsOrientationLandscape ? a.TitleString : a.ShortTitleString,
                        Description = a.Description,
                        Color = StyleHelper.TryParseDorlavanColor(a.Color).ToArgb()
                    });
                    return appointmentViews;
                });

                // Wait till user stop's scrolling the timetable view
                while ((DateTime.Now - _scrollTimeStamp).TotalMilliseconds < 50)
                {
                    // Polls every 10 ms; if the last layout change was 20 ms ago, about three more
                    // waits pass before the items are assigned.
                    await Task.Delay(10);
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Compared on the main thread, so only the refresh holding the newest count
                    // sets ItemsSource.
                    if (refresh == _refreshCount)
                        _schedule.ItemsSource = items;
                });
            }
            catch (Exception ex)
            {
                // A failure while building the items or waiting is reported through
                // Crashes.TrackError, and the scheduler keeps its current items.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Item type given to the scheduler: its property names are the ones listed in
        /// AppointmentMapping, and Appointment keeps the view model's appointment for taps and the
        /// location colour strip.
        /// </summary>
        class AppointmentView
        {
            public Java.Util.Calendar StartDate { get; set; }
            public Java.Util.Calendar EndDate { get; set; }
            public string TitleString { get; set; }
            public string Description { get; set; }
            public int Color { get; set; }
            public Torlelia.Dorlavan.Core.Appointment Appointment { get; set; }
        }
    }
}
