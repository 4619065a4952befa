/*
 * Drives the patient screens end to end on an in-process phone and server. Each test signs in,
 * opens the patient list from the drawer and taps a patient, then opens rows of the detail screen
 * and checks both the rendered screen text and what the server stores afterward. xUnit builds a
 * new class instance per test, so the field initializer gives each test its own PhoneHost, which
 * the test disposes with a using declaration. Screen text is matched literally, so row formats,
 * dialog lines such as "? confirm:" and date formats are all part of what is checked. Whether the
 * detail screen reloaded is judged by whether detail.List is still the same instance.
 */
using System;
using System.Linq;
using System.Threading;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Views;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Core.Helpers;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>
    /// Issue 8: the patient's note, appointments, goals, journals, measurements and tasks, opened
    /// from the rows of the patient detail screen, and the task list from the menu.
    /// </summary>
    public class PatientJobsTests
    {
        readonly PhoneHost phone = new PhoneHost();
        /// <summary>
        /// Set by SignedInAtPatient; Row and RowText read it, so that call must come first in each
        /// test.
        /// </summary>
        PatientDetailViewModel detail;

        /// <summary>Signs jvdberg in on an activated phone, opens the patient list from the menu and taps Anna de Vries.</summary>
        PatientJobsTests SignedInAtPatient()
        {
            // Signs in, then activates with the code the in-process server issues for this
            // device's id.
            var auth = Mvx.Resolve<IAuthDataService>();
            Assert.True(auth.AuthenticateUser("jvdberg", "Welkom01").Result.Success);
            Assert.True(auth.ActivateUser(phone.Api.ActivationCode(Settings.DeviceId).Value).Result.Success);
            // Navigation is started on the device's UI thread through Run.
            phone.Device.Run(() => Mvx.Resolve<IMvxNavigationService>().Navigate<MainViewModel>());
            MainMenu("patientlist", "Patiënten");
            // Row 1 is the patient tapped next; checking its text first makes a change in list
            // order fail here rather than on a later screen.
            Assert.Contains("[1] txtName TextView \"Vries, de, Anna\"", phone.Screen);
            phone.Item("list", 1);
            // The detail view model is taken from the top activity so tests can compare its List
            // instance across visits.
            detail = (PatientDetailViewModel)((MvxActivity)phone.Device.TopActivity).ViewModel;
            // Returns itself so a test can chain a Row call.
            return this;
        }

        /// <summary>Picks a drawer menu item; the screen changes after the drawer's closing delay.</summary>
        void MainMenu(string id, string title)
        {
            // WaitIdle first so the menu is tapped on a settled screen; WaitFor then polls,
            // because the switch comes after the drawer's closing delay, which idle does not
            // cover.
            phone.WaitIdle().Menu(id).WaitFor(screen => screen.StartsWith("== MainView: " + title));
        }

        /// <summary>What the server holds now, read through the app's data service.</summary>
        static T Stored<T>(Func<IPatientDataService, System.Threading.Tasks.Task<Result<T>>> call) => call(Mvx.Resolve<IPatientDataService>()).Result.Data;

        /// <summary>Taps the detail screen's row with this header.</summary>
        void Row(string header) => phone.Item("list", detail.List.FindIndex(i => i.HeaderText == header));

        /// <summary>
        /// First throws when no row has this header, so a renamed header fails the test at this
        /// point.
        /// </summary>
        string RowText(string header) => detail.List.First(i => i.HeaderText == header).Text;

        [Fact]
        public void NoteSaveStoresTheRemarksWhileCancelAndBackRestoreThem()
        {
            // Disposes the phone and its server when the test ends.
            using var _ = phone;
            SignedInAtPatient().Row("Notities");
            // Back after typing discards the edit, as Cancel does below; both leave the original
            // remark on the detail row.
            phone.Type("txtRemarks", "Weg ermee").Back();
            Row("Notities");
            phone.Type("txtRemarks", "Weg ermee").Tap("btnCancel");
            Assert.Equal("Liever ochtendafspraken.", RowText("Notities"));

            Row("Notities");
            Assert.Contains("txtRemarks EditText \"Liever ochtendafspraken.\"", phone.Screen);
            // Save returns to the detail screen with the new remark shown there and stored for
            // patient 2001.
            phone.Type("txtRemarks", "Alleen middagen").Tap("btnSave");
            Assert.StartsWith("== PatientDetailView", phone.Screen);
            Assert.Equal("Alleen middagen", RowText("Notities"));
            Assert.Equal("Alleen middagen", Stored(s => s.GetPatientDetail("2001")).Remarks);
        }

        [Fact]
        public void AppointmentsAreGroupedByDayFilteredAndOpenedByType()
        {
            using var _ = phone;
            SignedInAtPatient().Row("Volgende afspraak");
            var screen = phone.Screen;
            // The 10 items count day headers and appointments together.
            Assert.Contains($"list MvxListView 10 items", screen);
            // Day headers use the ddd dd MMM yyyy format in the current culture, relative to
            // today.
            Assert.Contains($"[0] txtHeader TextView \"{DateTime.Today.AddDays(-14):ddd dd MMM yyyy}\"", screen);
            Assert.Contains("[1] txtTime TextView \"13:00 - 14:00\" | txtDescription TextView \"Multidisciplinair overleg knie\" | txtType TextView \"Teamoverleg\"", screen);
            Assert.Contains($"[2] txtHeader TextView \"{DateTime.Today.AddDays(-7):ddd dd MMM yyyy}\"", screen);

            // The uppercase filter still matches the lower-case description text, leaving one day
            // header and one appointment.
            phone.Type("txtFilter", "OVERLEG");
            Assert.Contains("list MvxListView 2 items", phone.Screen);
            phone.Item("list", 1);
            // This appointment's type shows an alert with type and description, while row 3 of the
            // unfiltered list opens EditAppointmentView instead.
            Assert.Contains("? alert: Teamoverleg / Multidisciplinair overleg knie", phone.Screen);
            // Answer 1 dismisses the alert, and clearing the filter restores the full list.
            phone.Answer("1").Type("txtFilter", "");
            phone.Item("list", 3);
            Assert.StartsWith("== EditAppointmentView", phone.Screen);
        }

        [Fact]
        public void MarkingAGoalDoneAsksUpdatesTheServerAndTheDetailScreen()
        {
            using var _ = phone;
            SignedInAtPatient().Row("Hoofddoelen");
            phone.Item("list", 0);
            // Tapping a goal asks first; only Ja marks it done.
            Assert.Contains("? confirm: Wilt u dit doel afronden? [1) Ja] [2) Nee]", phone.Screen);
            phone.Answer("Ja");
            // The done goal's header gains (Behaald) and its action text is emptied.
            Assert.Contains("[0] txtHeader TextView \"Hoofddoel (Behaald)\" | txtText TextView \"Traplopen zonder pijn\" | txtAction TextView \"\"", phone.Screen);
            Assert.True(Stored(s => s.GetPatientGoals("2001", "3001")).Single(g => g.Id == "6001").Done);

            phone.Back();
            // Back on the detail screen, the goal row shows the updated text.
            Assert.Equal("- Traplopen zonder pijn(Behaald)", RowText("Hoofddoelen"));
        }

        [Fact]
        public void EditingAJournalSavesItAlsoWhenBackIsAnsweredWithSave()
        {
            using var _ = phone;
            SignedInAtPatient();
            // Kept to check at the end that the detail list was rebuilt.
            var shown = detail.List;
            Row("Volgende Behandeljournaal");
            // Opens the entry in row 1 for editing; Save returns to the journal list.
            phone.Item("list", 1);
            phone.Type("txtDescription", "Behandeling knie").Type("txtValue1", "Minder pijn").Type("txtValue2", "Buiging 125")
                .Type("txtValue3", "Vooruitgang").Type("txtValue4", "Fietsen").Tap("btnSave");
            // The row text joins date, description and the four values under their S, O, E and P
            // labels.
            Assert.Contains("[1] txtHeader TextView \"Behandeljournaal\" | txtText TextView \"Datum: " + DateTime.Today.ToString("ddd dd MMM yyyy")
                + " | Journaal: Behandeling knie | S: Minder pijn | O: Buiging 125 | E: Vooruitgang | P: Fietsen\"", phone.Screen);

            phone.Item("list", 2);
            // Back after a change asks whether to save; Ja saves and returns to the journal list.
            phone.Type("txtValue4", "Controle").Back();
            Assert.Contains("? confirm: Wilt u de gemaakte wijzigingen opslaan?", phone.Screen);
            phone.Answer("Ja");
            Assert.StartsWith("== PatientJournalsView", phone.Screen);
            // The server holds both edits, the one saved by the button and the one saved through
            // the Back question.
            var journals = Stored(s => s.GetPatientJournals("2001", "3001"));
            Assert.Equal(("Behandeling knie", "Fietsen"), journals.Where(j => j.Id == "5001").Select(j => (j.Description, j.Value4)).Single());
            Assert.Equal("Controle", journals.Single(j => j.Id == "5003").Value4);

            // An entry opened afterwards and left unchanged does not hide the saved edits.
            phone.Item("list", 0).Back().Back();
            // A new List instance means the detail screen reloaded on return.
            Assert.NotSame(shown, detail.List);
        }

        [Fact]
        public void MeasurementsListTheEpisodesMeasurements()
        {
            using var _ = phone;
            SignedInAtPatient().Row("Volgende Meting");
            var screen = phone.Screen;
            // The row lists the date, the instrument and the two pain scores.
            Assert.StartsWith("== PatientMeasurementView: Metingen", screen);
            Assert.Contains("list MvxListView 2 items", screen);
            Assert.Contains($"[0] txtHeader TextView \"Meting\" | txtText TextView \"Datum: {DateTime.Today.AddDays(-7):ddd dd MMM yyyy} | Instrument: NPRS | Pijn in rust: 2 | Pijn bij belasting: 6\"", screen);
        }

        [Fact]
        public void TasksOfThePatientAndFromTheMenuAreCompletedAfterAskingUntilTheEmptyLabelShows()
        {
            using var _ = phone;
            SignedInAtPatient().Row("Volgende Taak");
            // The task header carries its priority.
            Assert.Contains("[0] txtHeader TextView \"Taak (Prio: Hoog)\"", phone.Screen);
            phone.Item("list", 0);
            Assert.Contains("? confirm: Wilt u deze taak afronden? [1) Ja] [2) Nee]", phone.Screen);
            phone.Answer("Ja");
            // After Ja the screen list is empty and the server holds no tasks for patient 2001.
            Assert.Contains("list MvxListView 0 items", phone.Screen);
            Assert.Empty(Stored(s => s.GetPatientTasks("2001")));

            // Two Backs reach the main screen so the drawer can open the task list.
            phone.Back().Back();
            MainMenu("tasks", "Taken & Signaleringen");
            // The menu's task list shows 2 items and no empty label.
            Assert.Contains("list MvxListView 2 items", phone.Screen);
            Assert.DoesNotContain("txtEmpty", phone.Screen);
            // Nee keeps the task.
            phone.Item("list", 0).Answer("Nee");
            Assert.Contains("list MvxListView 2 items", phone.Screen);
            // Each Ja removes the top task, so two of them empty the list.
            phone.Item("list", 0).Answer("Ja").Item("list", 0).Answer("Ja");
            // The empty label appears directly above the now empty list.
            Assert.Contains("txtEmpty TextView \"Er zijn geen openstaande taken\"\nlist MvxListView 0 items", phone.Screen);
        }

        [Fact]
        public void DetailScreenReloadsOnReturnOnlyAfterAChangeOrFromTheAppointments()
        {
            using var _ = phone;
            SignedInAtPatient();
            // Visits that change nothing, including a goal question answered Nee, must leave this
            // same List instance in place.
            var shown = detail.List;
            Row("Volgende Meting");
            phone.Back();
            Row("Hoofddoelen");
            phone.Item("list", 0).Answer("Nee").Back();
            Row("Volgende Taak");
            phone.Back();
            Row("Volgende Behandeljournaal");
            phone.Back();
            Assert.Same(shown, detail.List);

            // Returning from the appointments reloads even without a change.
            Row("Volgende afspraak");
            phone.Back();
            Assert.NotSame(shown, detail.List);
            shown = detail.List;
            Row("Volgende Taak");
            // Completing a task counts as a change, so the detail screen reloads and the next-task
            // row shows a dash once none is left.
            phone.Item("list", 0).Answer("Ja").Back();
            Assert.NotSame(shown, detail.List);
            Assert.Equal("-", RowText("Volgende Taak"));
        }

        [Fact]
        public void JournalBackAsksOnlyAfterAChangeAndNoKeepsTheServersJournal()
        {
            using var _ = phone;
            SignedInAtPatient().Row("Volgende Behandeljournaal");
            // Opening an entry and going back without edits returns without any question.
            phone.Item("list", 0).Back();
            Assert.StartsWith("== PatientJournalsView", phone.Screen);
            Assert.DoesNotContain("? confirm", phone.Screen);

            phone.Item("list", 0).Type("txtDescription", "Anders").Back();
            Assert.Contains("? confirm: Wilt u de gemaakte wijzigingen opslaan?", phone.Screen);
            // Nee leaves the server's description for entry 5002 as it was.
            phone.Answer("Nee");
            Assert.StartsWith("== PatientJournalsView", phone.Screen);
            Assert.Equal("Behandeling", Stored(s => s.GetPatientJournals("2001", "3001")).Single(j => j.Id == "5002").Description);
        }
    }
}
