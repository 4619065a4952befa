/*
 * Sets an appointment's start and end by chaining a date picker and a time picker. Tapping the
 * start or end panel stores the current value and a setter callback in _dateTime and
 * _onOkCallback. OnDateSet replaces the date part and opens the time picker, and OnTimeSet sets
 * hour and minute and hands the result to the callback. Those two fields are the only state the
 * pickers share, so one pick must finish before another starts.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Android.Widget;
using Wdullaer.MaterialDateTimePicker.Date;
using Wdullaer.MaterialDateTimePicker.Time;
using Xamarin.Essentials;
using Torlelia.Dorlavan.Core;
using Task = System.Threading.Tasks.Task;
using DatePickerDialog = Wdullaer.MaterialDateTimePicker.Date.DatePickerDialog;
using TimePickerDialog = Wdullaer.MaterialDateTimePicker.Time.TimePickerDialog;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class EditAppointmentView : BaseActivity<EditAppointmentViewModel>, TimePickerDialog.IOnTimeSetListener, DatePickerDialog.IOnDateSetListener
    {
        private const string DATEPICKER_TAG = "datepicker";
        private const string TIMEPICKER_TAG = "timepicker";

        private DateTime _dateTime;
        private Action<DateTime> _onOkCallback;

        private LinearLayout pnlStart;
        private LinearLayout pnlEnd;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.EditAppointmentView);

            InitToolbar();
            InitView();

            // Keeps the title text in step with the view model's Title.
            ViewModel.ListenForPropertyChanged(() => ViewModel.Title, () =>
            {
                UpdateTitleText();
            });
        }

        protected override void OnDestroy()
        {
            // Detaches the handlers attached in InitView, which must therefore have run.
            pnlStart.Click -= Start_Click;
            pnlEnd.Click -= End_Click;

            base.OnDestroy();
        }

        private void ShowDatePicker(DateTime? date, Action<DateTime> onOkCallback)
        {
            // An empty start or end opens the pickers on the current date and time.
            if (!date.HasValue)
            {
                date = DateTime.Now;
            }

            this._dateTime = date.Value;
            this._onOkCallback = onOkCallback;
            // The picker counts months from 0, so March (Month 3) is passed as 2.
            var datePicker = DatePickerDialog.NewInstance(this, _dateTime.Year, _dateTime.Month - 1, _dateTime.Day);
            datePicker.Show(this.SupportFragmentManager, DATEPICKER_TAG);
        }

        private void ShowTimePicker()
        {
            // The final true asks for a 24-hour clock.
            var timePicker = TimePickerDialog.NewInstance(this, _dateTime.Hour, _dateTime.Minute, true);
            timePicker.Show(this.SupportFragmentManager, TIMEPICKER_TAG);
        }

        public void InitView()
        {
            pnlStart = FindViewById<LinearLayout>(Resource.Id.pnlStart);
            pnlStart.Click += Start_Click;

            pnlEnd = FindViewById<LinearLayout>(Resource.Id.pnlEnd);
            pnlEnd.Click += End_Click;
        }

        private void Start_Click(object sender, EventArgs e)
        {
            ShowDatePicker(ViewModel.StartDate, (date) =>
            {
                ViewModel.StartDate = date;
            });
        }

        private void End_Click(object sender, EventArgs e)
        {
            ShowDatePicker(ViewModel.EndDate, (date) =>
            {
                ViewModel.EndDate = date;
            });
        }

        public void OnDateSet(DatePickerDialog view, int year, int month, int day)
        {
            // Adds 1 back to the 0-based month (2 becomes March) and keeps the earlier hour and
            // minute until the time picker replaces them.
            _dateTime = new DateTime(year, month + 1, day, _dateTime.Hour, _dateTime.Minute, 0);

            ShowTimePicker();
        }

        public void OnTimeSet(TimePickerDialog view, int hourOfDay, int minute, int second)
        {
            // Seconds are always set to 0, and the callback runs only from here.
            _dateTime = new DateTime(_dateTime.Year, _dateTime.Month, _dateTime.Day, hourOfDay, minute, 0);

            _onOkCallback?.Invoke(_dateTime);
        }
    }
}
