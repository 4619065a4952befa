/*
 * Drives the signed-in app's calendar by reading its screen as text: day, week and month tabs,
 * another therapist's calendar, creating and changing appointments with their validation alerts,
 * and the view model's month loading and unloading. Each test starts from SignedIn, which walks
 * login, terms, activation and pincode entry with the fingerprint sensor reported absent, then
 * waits for a known appointment. TapAppointment turns an appointment's screen line into its list
 * index. Some tests swap a data-service call through Answering to fail or hold it, and one edits a
 * copy of the API data file before signing in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MobileApi;
using MvvmCross;
using Plugin.Fingerprint;
using Newtonsoft.Json.Linq;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Droid;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>The calendar, new and changed appointments, on the phone against stubs/MobileApi.</summary>
    public class CalendarJobTests
    {
        /// <summary>
        /// Read once when the class is first used, so every expected date in these tests is derived
        /// from the same day.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>jvdberg's first sign-in (pincode 12345, no fingerprint sensor), up to the calendar.</summary>
        static PhoneHost SignedIn(IDictionary<string, string> settings = null, string dataFile = null)
        {
            var phone = new PhoneHost(settings, dataFile: dataFile);
            // With the sensor reported absent, no fingerprint step follows the pincode; the
            // finally block restores it for later tests even when a sign-in step throws.
            CrossFingerprint.Current.Available = false;
            try
            {
                phone.Type("txtUsername", "jvdberg").Tap("btnNext").Type("txtPassword", "Welkom01").Tap("btnLogin").Tap("btnAccept");
                // The activation code is computed by the API host for this device's id, which is
                // what the activation screen accepts.
                phone.Type("txtActivationCode", phone.Api.ActivationCode(Core.Helpers.Settings.DeviceId).ToString()).Tap("btnActivate");
                // The same pincode is typed twice, once for entry and once for the repeat.
                phone.Type("txtField", "12345").Type("txtField", "12345");
                // Waiting for a known appointment means callers get a calendar whose first month
                // has already loaded.
                phone.WaitFor(s => s.Contains("09:00-09:30 Vries, de, Anna"));
            }
            finally
            {
                CrossFingerprint.Current.Available = true;
            }
            return phone;
        }


        /// <summary>
        /// The invariant culture keeps the format fixed whatever the device culture, e.g. 1 March
        /// 2027 gives "2027-03-01".
        /// </summary>
        static string Day(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>Taps the schedule's visible appointment whose line holds the text.</summary>
        static PhoneHost TapAppointment(PhoneHost phone, string text)
        {
            // Item lines on the screen start with "[n]"; the first one holding the text is taken,
            // and First throws if none does.
            var line = phone.Screen.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("[") && l.Contains(text));
            // The index is the text between the brackets: for "[12] 09:00…" IndexOf(']') is 3, so
            // Substring(1, 2) gives "12".
            return phone.Item("SfSchedule", int.Parse(line.Substring(1, line.IndexOf(']') - 1)));
        }

        [Fact]
        public void CalendarShowsDayWeekAndMonthThroughTheTabsAndATappedDayOpens()
        {
            // These two settings make the schedule open with week-view options and print the item
            // text color, which the next assertion expects as #FFFFFF.
            using var phone = SignedIn(new Dictionary<string, string> { ["WeekView"] = "1", ["CalendarItemTextColor"] = "1" });
            Assert.Contains("09:00-09:30 Vries, de, Anna (text #FFFFFF)", phone.Screen);

            // Steps back to Monday: Sunday (0) gives (0 + 6) % 7 = 6 days back, Wednesday (3)
            // gives 9 % 7 = 2; Monday plus 6 days is the Sunday the week view must show.
            var monday = Today.AddDays(-(((int)Today.DayOfWeek + 6) % 7));
            var screen = phone.Item("tabs", 1).Screen;
            Assert.Contains("SfSchedule WeekView", screen);
            Assert.Contains(Day(monday.AddDays(6)), screen);
            Assert.Contains("10:00-10:30 Jansen, Bram", screen);

            // Typing a date into the month view moves it a week ahead; tapping that date opens it
            // in day view and the tab strip returns to index 0, marked with an asterisk.
            screen = phone.Item("tabs", 2).Type("SfSchedule", Day(Today.AddDays(7))).Screen;
            Assert.Contains("SfSchedule MonthView", screen);
            screen = phone.Tap("SfSchedule").WaitFor(s => s.Contains("09:00-09:30 Vries"));
            Assert.Contains($"SfSchedule DayView {Today.AddDays(7).ToString("ddd yyyy-MM-dd", CultureInfo.InvariantCulture)}", screen);
            Assert.Contains("tabs TabLayout [0] Dag*", screen);
        }

        [Fact]
        public void AnotherTherapistsCalendarShowsItsAppointments()
        {
            using var phone = SignedIn();
            // Waits until the therapist button shows the signed-in user's own name before
            // switching to another calendar.
            phone.WaitFor(s => s.Contains("btnSelectTherapist Button \"Joris van den Berg\""));
            phone.Tap("btnSelectTherapist").Answer("Sanne Meijer");
            var screen = phone.WaitFor(s => s.Contains("Visser, Daan"));
            Assert.Contains("btnSelectTherapist Button \"Sanne Meijer\"", screen);
            Assert.Contains("13:00-13:15 Materiaal bestellen", screen);
            // An entry from the user's own calendar must disappear once another calendar is shown.
            Assert.DoesNotContain("Teamoverleg", screen);
        }

        [Fact]
        public void NewAppointmentByTappingAnEmptyTimeIsCheckedStoredAndShown()
        {
            using var phone = SignedIn();
            var day = Today.AddDays(5);
            // Typing a date and time selects an empty slot; tapping it asks for the kind, and
            // saving a note with no text raises the alert.
            var screen = phone.Type("SfSchedule", Day(day) + " 10:00").Tap("SfSchedule").Answer("Notitie").Tap("btnSave").Screen;
            Assert.Contains("? alert: Er is nog geen notitie ingevuld", screen);
            // Back leaves the editor, so the next tap on the slot starts a new appointment.
            phone.Answer("OK").Back();

            screen = phone.Tap("SfSchedule").Answer("Behandeling").Screen;
            Assert.StartsWith("== EditAppointmentView: Nieuwe Behandeling", screen);
            Assert.Contains($"txtStart TextView \"{day:dd-MM-yyyy} 10:00\"", screen);
            Assert.Contains("? alert: Er is nog geen patiënt geselecteerd", phone.Tap("btnSave").Screen);
            phone.Answer("OK");

            // The search text narrows the patient picker to a single match, which index 0 then
            // picks.
            Assert.Contains("lstPatients MvxListView 1 items", phone.Tap("txtPatient").Type("search", "vri").Screen);
            phone.Item("lstPatients", 0).Tap("txtEpisode").Answer("Knieklachten rechts").Tap("txtAgenda").Answer("Joris van den Berg");
            // Filtering types by "int" leaves one type; choosing it renames the editor and moves
            // the end to 11:00, one hour after the 10:00 start, so the type's length sets the end.
            Assert.Contains("lstAppointmentTypes MvxListView 1 items", phone.Tap("txtAppointmentType").Type("txtFilter", "int").Screen);
            screen = phone.Item("lstAppointmentTypes", 0).Screen;
            Assert.StartsWith("== EditAppointmentView: Nieuwe Intake", screen);
            Assert.Contains("txtPatient TextView \"Vries, de, Anna\"", screen);
            Assert.Contains("txtEpisode TextView \"Knieklachten rechts\"", screen);
            Assert.Contains($"txtEnd TextView \"{day:dd-MM-yyyy} 11:00\"", screen);

            // The end panel asks for a date and then a time; an end equal to the start is
            // rejected.
            screen = phone.Tap("pnlEnd").Answer(Day(day)).Answer("10:00").Tap("btnSave").Screen;
            Assert.Contains("? alert: De start en eindtijd mag niet gelijk zijn", screen);
            // An end on the next day asks for confirmation, and "Nee" keeps the editor open to set
            // a same-day end.
            screen = phone.Answer("OK").Tap("pnlEnd").Answer(Day(day.AddDays(1))).Answer("10:30").Tap("btnSave").Screen;
            Assert.Contains("? confirm: Deze afspraak omvat meerdere dagen, is dat gewenst?", screen);
            phone.Answer("Nee").Tap("pnlEnd").Answer(Day(day)).Answer("11:15").Type("txtDescription", "Eerste afspraak").Tap("btnSave");
            // The saved appointment shows with the chosen 10:00 start and 11:15 end.
            phone.WaitFor(s => s.Contains("10:00-11:15 Vries, de, Anna"));
        }

        [Fact]
        public void TappedAppointmentIsChangedWithItsTypeLockedOrOpensItsJournalOrPatient()
        {
            using var phone = SignedIn();
            Assert.Contains("? actionsheet: 9:00 Vries, de, Anna [1) Behandeling wijzigen] [2) Journaal bewerken] [3) Patiënt weergeven]",
                TapAppointment(phone, "09:00-09:30 Vries").Screen);
            var screen = phone.Answer("Behandeling wijzigen").Screen;
            Assert.StartsWith("== EditAppointmentView: Behandeling wijzigen", screen);
            // For an existing appointment the patient, episode, agenda and type lines must be
            // marked disabled; ".*" allows any text between the field and the marker.
            foreach (var locked in new[] { "txtPatient TextView \"Vries, de, Anna\"", "txtEpisode", "txtAgenda", "txtAppointmentType TextView \"Behandeling\"" })
            {
                Assert.Matches(locked + ".* \\(disabled\\)", screen);
            }
            // Moving the start to 13:00 keeps the 30-minute length, so the item reads 13:00-13:30
            // and the 09:00 one is gone.
            phone.Tap("pnlStart").Answer(Day(Today)).Answer("13:00").Tap("btnSave");
            screen = phone.WaitFor(s => s.Contains("13:00-13:30 Vries, de, Anna"));
            Assert.DoesNotContain("09:00-09:30 Vries", screen);

            Assert.StartsWith("== EditPatientJournalView", TapAppointment(phone, "13:00-13:30 Vries").Answer("Journaal bewerken").Screen);
            // Back must return to the main view before the appointment can be tapped again.
            phone.Back().WaitFor(s => s.StartsWith("== MainView"));
            Assert.StartsWith("== PatientDetailView", TapAppointment(phone, "13:00-13:30 Vries").Answer("Patiënt weergeven").Screen);
        }

        [Fact]
        public void NewAppointmentFromAPatientsAppointmentListHasThePatientChosen()
        {
            using var phone = SignedIn();
            TapAppointment(phone, "09:00-09:30 Vries").Answer("Patiënt weergeven");
            var screen = phone.WaitFor(s => s.Contains("Volgende afspraak"));
            Assert.StartsWith("== PatientDetailView", screen);
            // Item 1 of the detail list is the next-appointment row, whose add button starts an
            // appointment with patient and agenda filled in.
            screen = phone.Item("list", 1).Tap("btnAdd").Answer("Behandeling").Screen;
            Assert.StartsWith("== EditAppointmentView: Nieuwe Behandeling", screen);
            Assert.Contains("txtPatient TextView \"Vries, de, Anna\"", screen);
            Assert.Contains("txtAgenda TextView \"Joris van den Berg\"", screen);
            var day = Today.AddDays(4);
            phone.Tap("txtEpisode").Answer("Knieklachten rechts").Tap("pnlStart").Answer(Day(day)).Answer("15:00").Tap("btnSave");
            // Formatted without a culture, so this matches only while the app's list uses the same
            // current culture.
            screen = phone.WaitFor(s => s.Contains(day.ToString("ddd dd MMM yyyy")));
            Assert.StartsWith("== PatientAppointmentsView", screen);
            Assert.Contains("\"15:00 - 15:30\"", screen);
        }

        // ---- the rules these rest on ----

        [Fact]
        public void VisibleMonthsLoadAndMonthsTwoAwayAreUnloaded()
        {
            using var phone = SignedIn();
            // Runs on the device thread to reach the single CalendarView fragment of the top
            // activity and take its view model; Single throws unless exactly one is present.
            var calendar = phone.Device.Run(() => ((AndroidX.Fragment.App.FragmentActivity)phone.Device.TopActivity).SupportFragmentManager.Fragments.OfType<CalendarView>().Single().ViewModel);
            // Copies the appointments before searching them; 4001 is the id the checks below
            // expect in the current month's data.
            bool Holds(string id) => calendar.Appointments.ToList().Any(a => a.Id == id);
            void Show(DateTime date, Func<bool> loaded)
            {
                phone.Type("SfSchedule", Day(date));
                // Polls up to 50 times at 100 ms, about five seconds; the assertion message is the
                // date that failed.
                for (var i = 0; i < 50 && !loaded(); i++) Thread.Sleep(100);
                Assert.True(loaded(), Day(date));
            }

            // Showing the next month keeps the current month loaded, showing the month two away
            // unloads it, and coming back loads it again.
            Show(Today, () => Holds("4001"));
            Show(Today.AddMonths(1), () => Holds("4001"));
            Show(Today.AddMonths(2), () => !Holds("4001"));
            Show(Today, () => Holds("4001"));

            // A month whose fetch failed is fetched when it is shown again.
            Show(Today.AddMonths(2), () => !Holds("4001"));
            // Only the first month fetch gets the failed result; later calls get null from the
            // handler.
            var calls = 0;
            Answering<ICalendarDataService>.Replace("GetMonthAppointments", args =>
                Interlocked.Increment(ref calls) == 1 ? Task.FromResult(Result<List<Appointment>>.FailedResult("Geen verbinding")) : null);
            // Showing today's month makes exactly one fetch, and the wait ends once refreshing is
            // over.
            Show(Today, () => calls == 1 && !calendar.IsRefreshing);
            // A different day in the same month, the 1st or the 2nd when today is the 1st, shows
            // the failed month again, which must now be fetched and hold 4001.
            Show(new DateTime(Today.Year, Today.Month, Today.Day == 1 ? 2 : 1), () => Holds("4001"));

            // A month still under way when the person's calendar is chosen again is not added to it.
            var release = new TaskCompletionSource<bool>();
            Task late = null;
            // Only calls whose second argument equals 12 are held until release; the held task is
            // kept in late.
            Answering<ICalendarDataService>.Replace("GetMonthAppointments", args =>
                (int?)args[1] == 12 ? late = release.Task.ContinueWith(_ => Result<List<Appointment>>.SuccessResult(new List<Appointment> { new Appointment { Id = "late", StartDate = Today } })) : null);
            phone.Tap("btnSelectTherapist").Answer("Sanne Meijer");
            // Waits up to about five seconds for the held fetch to start.
            for (var i = 0; i < 50 && late == null; i++) Thread.Sleep(100);
            // The own calendar is chosen again before the held fetch ends, so its late result must
            // not be added.
            phone.Tap("btnSelectTherapist").Answer("Joris van den Berg");
            release.SetResult(true);
            late.Wait();
            Show(Today, () => Holds("4001"));
            Assert.False(Holds("late"));
        }

        [Fact]
        public void DefaultTypeIsTheMarkedOneAndMissingTypeOrAgendaIsReported()
        {
            // Copies the default API data as JSON, turns off the user's Calendar flag, deactivates
            // note types and moves the default mark to Intake, then writes it to a fresh folder
            // under the expected file name.
            var data = JObject.Parse(File.ReadAllText(MobileApiHost.DefaultDataFile));
            data["Users"].First(u => (string)u["Username"] == "jvdberg")["Calendar"] = false;
            var types = (JArray)data["AppointmentTypes"];
            types.Where(t => (string)t["Kind"] == "note").ToList().ForEach(t => t["IsActive"] = false);
            types.First(t => (string)t["Name"] == "Behandeling")["IsDefault"] = false;
            types.First(t => (string)t["Name"] == "Intake")["IsDefault"] = true;
            var dataFile = Path.Combine(Directory.CreateTempSubdirectory("api").FullName, MobileApiHost.DataFileName);
            File.WriteAllText(dataFile, data.ToString());

            using var phone = SignedIn(dataFile: dataFile);
            // With no active note type, a note opens untitled with no type and saving reports the
            // missing type.
            var screen = phone.Type("SfSchedule", Day(Today.AddDays(5)) + " 10:00").Tap("SfSchedule").Answer("Notitie").Screen;
            Assert.StartsWith("== EditAppointmentView: Nieuwe Afspraak", screen);
            Assert.Contains("? alert: Er is nog geen afspraaktype geselecteerd", phone.Tap("btnSave").Screen);

            // The default-marked type is now Intake, and with the user's Calendar flag off the
            // agenda keeps its placeholder, so saving reports a missing agenda.
            screen = phone.Answer("OK").Back().Tap("SfSchedule").Answer("Behandeling").Screen;
            Assert.StartsWith("== EditAppointmentView: Nieuwe Intake", screen);
            Assert.Contains("txtAgenda TextView \"Agenda\"", screen);
            Assert.Contains("? alert: Er is nog geen agenda geselecteerd", phone.Tap("txtPatient").Item("lstPatients", 0).Tap("btnSave").Screen);
        }

        [Fact]
        public void APatientsEpisodeIsNotTakenFromThePatientPickedBefore()
        {
            // Carla's current episode is closed, and the edit screen lists open episodes only.
            using var phone = SignedIn(new Dictionary<string, string> { ["ShowActivePatients"] = "false" });
            // ShowActivePatients is off so the picker lists the patient whose only episode is
            // closed.
            phone.Type("SfSchedule", Day(Today.AddDays(5)) + " 10:00").Tap("SfSchedule").Answer("Behandeling");
            Assert.Contains("txtEpisode TextView \"Lage rug\"", phone.Tap("txtPatient").Item("lstPatients", 1).Screen);
            // Picking the patient at index 0 after index 1 must reset the episode to its "Episode"
            // placeholder instead of keeping the earlier patient's episode.
            var screen = phone.Tap("txtPatient").Item("lstPatients", 0).Screen;
            Assert.Contains("txtPatient TextView \"Bakker, Carla\"", screen);
            Assert.Contains("txtEpisode TextView \"Episode\"", screen);
        }

        [Fact]
        public void AppointmentLengthFollowsTypeStartAndEnd()
        {
            // No sign-in is needed here; the view model is built straight from the container.
            using var phone = new PhoneHost();
            // A fixed date keeps the expected end times independent of today.
            var start = new DateTime(2027, 3, 1, 9, 0, 0);
            EditAppointmentViewModel Edit(Appointment appointment)
            {
                // IoCConstruct fills the constructor's dependencies, and Prepare loads the
                // appointment to edit.
                var vm = Mvx.IoCProvider.IoCConstruct<EditAppointmentViewModel>();
                vm.Prepare(new EditAppointmentConfig(appointment));
                return vm;
            }

            // With no type and no length the end is 30 minutes after the start; an existing
            // appointment keeps its own length of 20.
            Assert.Equal(start.AddMinutes(30), Edit(new Appointment { StartDate = start }).EndDate);
            Assert.Equal(start.AddMinutes(20), Edit(new Appointment { Id = "1", StartDate = start, Length = 20 }).EndDate);

            var appointment = new Appointment { StartDate = start, AppointmentType = new AppointmentType { DefaultDuration = 45 } };
            var edit = Edit(appointment);
            Assert.Equal(start.AddMinutes(45), edit.EndDate);
            // Moving the start from 9:00 to 10:00 keeps the type's 45 minutes, so the end becomes
            // 10:45, 105 minutes after 9:00.
            edit.StartDate = start.AddHours(1);
            Assert.Equal(start.AddMinutes(105), edit.EndDate);
            // An end at 10:10 with a 10:00 start stores a length of 10; an end at 9:00, before the
            // start, stores 0 rather than a negative length.
            edit.EndDate = start.AddMinutes(70);
            Assert.Equal(10, appointment.Length);
            edit.EndDate = start;
            Assert.Equal(0, appointment.Length);
            // With a stored length of 0, moving the start back to 9:00 falls back to the type's 45
            // minutes, giving 9:45.
            edit.StartDate = start;
            Assert.Equal(start.AddMinutes(45), edit.EndDate);
        }
    }
}
