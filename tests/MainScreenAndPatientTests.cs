/*
 * Drives the signed-in main screen: the drawer menu, the patient list with search and filter
 * switches, a patient's detail, info and contact actions, and taking a profile photo. SignedIn
 * walks the first sign-in with the fingerprint sensor reported absent, then waits for the calendar
 * page, and Open picks a drawer entry and waits for its title. One test skips the phone and builds
 * PatientListViewModel against a proxy server that records each request's flags; another sets
 * IsAbakusUser after sign-in. Settings and the IoC container are global, so tests change them in
 * place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using Plugin.Fingerprint;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Core.Helpers;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>The main screen with its drawer, the patient list, the patient's detail, info and photo, on the phone against the API stand-in.</summary>
    public class MainScreenAndPatientTests
    {
        /// <summary>jvdberg's first sign-in (pincode 12345, no fingerprint sensor), up to the main screen.</summary>
        static PhoneHost SignedIn()
        {
            var phone = new PhoneHost();
            // The sensor is reported absent so no fingerprint step follows the pincode; finally
            // restores it even when a step throws.
            CrossFingerprint.Current.Available = false;
            try
            {
                phone.Type("txtUsername", "jvdberg").Tap("btnNext").Type("txtPassword", "Welkom01").Tap("btnLogin").Tap("btnAccept");
                // The activation code is computed by the API host for this device's id.
                phone.Type("txtActivationCode", phone.Api.ActivationCode(Settings.DeviceId).ToString()).Tap("btnActivate");
                phone.Type("txtField", "12345").Type("txtField", "12345");
                // Sign-in is complete once the main view shows its calendar page.
                WaitFor(phone, "== MainView: Agenda");
            }
            finally
            {
                CrossFingerprint.Current.Available = true;
            }
            return phone;
        }

        /// <summary>Waits for text that comes after a delay the UI does not count as work (the drawer's closing).</summary>
        static string WaitFor(PhoneHost phone, string text) => PhoneHost.WaitFor(phone.Device, text);

        /// <summary>
        /// Menu returns the host, so the wait reads the screen after the chosen entry, e.g. "==
        /// MainView: Patiënten".
        /// </summary>
        static string Open(PhoneHost phone, string menuId, string title) => WaitFor(phone.Menu(menuId), "== MainView: " + title);

        /// <summary>The patient list with the given switches of the filter screen turned over.</summary>
        static string Filtered(PhoneHost phone, params string[] switches)
        {
            phone.Menu("action_filter");
            Assert.StartsWith("== PatientFilterView", phone.Screen);
            // Each id is tapped once, so a switch named twice ends where it started; Back returns
            // to the list, whose screen is returned.
            foreach (var id in switches) phone.Tap(id);
            return phone.Back().Screen;
        }

        [Fact]
        public void DrawerMenuOpensEachScreen()
        {
            using var phone = SignedIn();
            // Tapping the toolbar opens the drawer, where [x] marks the page now shown.
            var screen = phone.Tap("tools_toolbar").Screen;
            Assert.Contains("navigationView NavigationView menu: calendar \"Agenda\" [x], tasks \"Taken en Signaleringen\", patientlist \"Patiënten\", media \"Media\", info \"Info\", settings \"Instellingen\", logoff \"Uitloggen\"", screen);
            // Back closes the drawer and stays on the calendar page instead of leaving the main
            // view.
            screen = phone.Back().Screen;
            Assert.StartsWith("== MainView: Agenda", screen);
            Assert.DoesNotContain("navigationView", screen);

            Open(phone, "tasks", "Taken & Signaleringen");
            Open(phone, "patientlist", "Patiënten");
            Open(phone, "media", "Media");
            Open(phone, "info", "Info");
            Open(phone, "settings", "Instellingen");
            // Coming back to the calendar must bring its tabs back.
            Assert.Contains("tabs TabLayout", Open(phone, "calendar", "Agenda"));
        }

        [Fact]
        public void PatientListSearchesAndFilters()
        {
            using var phone = SignedIn();
            var screen = Open(phone, "patientlist", "Patiënten");
            // The default filter lists two patients, and index 1 is the one most later checks
            // open.
            Assert.Contains("list MvxListView 2 items", screen);
            Assert.Contains("[1] txtName TextView \"Vries, de, Anna\"", screen);

            screen = phone.Type("action_search", "ANN").Screen;
            // The search ignores case, so "ANN" keeps one patient, now at index 0.
            Assert.Contains("list MvxListView 1 items\n  [0] txtName TextView \"Vries, de, Anna\"", screen);
            // The search is cleared first so it does not narrow the filtered count checked next.
            phone.Type("action_search", "");

            // Flipping both switches widens the list from two patients to five.
            screen = Filtered(phone, "swActive", "swOwn");
            Assert.StartsWith("== MainView: Patiënten", screen);
            Assert.Contains("list MvxListView 5 items", screen);
            Assert.Contains("\"Bakker, Carla\"", screen);
            Assert.Contains("\"Visser, Daan\"", screen);
        }

        [Fact]
        public void PatientDetailShowsRowsEpisodesAndPhoto()
        {
            using var phone = SignedIn();
            Open(phone, "patientlist", "Patiënten");
            var screen = phone.Item("list", 1).Screen;
            Assert.StartsWith("== PatientDetailView: Patiëntdossier", screen);
            Assert.Contains("imgProfile RoundedImageView empty (tappable)", screen);
            Assert.Contains("txtEpisode TextView \"Knieklachten rechts\"", screen);
            // The detail holds six rows: notes at 0 with an edit action, goals at 2, next task at
            // 5.
            Assert.Contains("list MvxListView 6 items", screen);
            Assert.Contains("[0] txtHeader TextView \"Notities\" | txtText TextView \"Liever ochtendafspraken.\" | txtAction TextView \"Wijzigen\"", screen);
            Assert.Contains("[2] txtHeader TextView \"Hoofddoelen\" | txtText TextView \"- Traplopen zonder pijn\"", screen);
            Assert.Contains("[5] txtHeader TextView \"Volgende Taak\"", screen);

            phone.Tap("btnEpisode");
            // The sheet lists the closed episode with "(afgesloten)" plus a cancel entry, and
            // answering "2" picks by its number.
            Assert.Contains("? actionsheet: Episode selecteren [1) Knieklachten rechts] [2) Schouder links (afgesloten)] [3) Annuleren]", phone.Screen);
            screen = phone.Answer("2").Screen;
            Assert.Contains("txtEpisode TextView \"Schouder links (afgesloten)\"", screen);
            // The goals row follows the chosen episode and shows which goal was reached.
            Assert.Contains("[2] txtHeader TextView \"Hoofddoelen\" | txtText TextView \"- Arm boven het hoofd heffen(Behaald)\"", screen);

            // One episode: no choice to make.
            screen = phone.Back().Item("list", 0).Screen;
            Assert.Contains("txtName TextView \"Jansen, Bram\"", screen);
            Assert.DoesNotContain("btnEpisode", screen);
        }

        [Fact]
        public void PatientInfoAndContactOpenTheOtherApps()
        {
            using var phone = SignedIn();
            Open(phone, "patientlist", "Patiënten");
            var screen = phone.Item("list", 1).Tap("btnInfo").Screen;
            Assert.StartsWith("== PatientInfoView", screen);
            Assert.Contains("[0] txtTitle TextView \"Patientnummer\" | txtSubTitle TextView \"2001\"", screen);
            Assert.Contains("[1] txtTitle TextView \"Geboortedatum\" | txtSubTitle TextView \"12-03-1984", screen);
            Assert.Contains("[5] txtTitle TextView \"Arts\" | txtSubTitle TextView \"Joris van den Berg\"", screen);
            // Tapping the address row opens a map view intent with the address as query.
            Assert.Contains("shown: opened: android.intent.action.VIEW geo:0,0?q=Lindelaan+4+3012+AB+Rotterdam", phone.Item("list", 2).Screen);
            phone.Item("list", 3);
            // With two phone numbers the app asks which to call, and the second choice opens a
            // tel: link for it.
            Assert.Contains("? actionsheet: Bellen [1) 06-12345678] [2) 010-1234567] [3) Annuleren]", phone.Screen);
            Assert.Contains("shown: opened: tel:010-1234567", phone.Answer("2").Screen);
            Assert.Contains("shown: opened: mailto:anna.devries@voorbeeld.test", phone.Item("list", 4).Screen);

            phone.Back();
            // Back returns to the detail, whose SMS button uses the mobile number.
            Assert.Contains("shown: opened: smsto:06-12345678", phone.Tap("btnSms").Screen);

            // Bram has no mobile number and no e-mail address; Eva (another therapist's) has no address.
            phone.Back().Item("list", 0).Tap("btnSms");
            Assert.Contains("? alert: Er is geen mobiel telefoonnummer aanwezig", phone.Screen);
            phone.Answer("OK").Tap("btnEmail");
            Assert.Contains("? alert: Er is geen emailadres aanwezig", phone.Screen);
            phone.Answer("OK").Back();
            // Flipping the own-patients switch brings another therapist's patients into the list
            // so the search can find one without an address.
            Filtered(phone, "swOwn");
            phone.Type("action_search", "eva").Item("list", 0).Tap("btnAddress");
            Assert.Contains("? alert: Er is geen adres aanwezig", phone.Screen);
        }

        [Fact]
        public void ProfilePhotoIsTakenSavedAndViewed()
        {
            using var phone = SignedIn();
            var shot = Path.Combine(phone.DataFolder, "shot.jpg");
            // An 8-byte file is written to be returned as the camera's picture, and the screen
            // then reports a bitmap of that size.
            File.WriteAllBytes(shot, new byte[] { 0xFF, 0xD8, 1, 2, 3, 4, 0xFF, 0xD9 });
            Open(phone, "patientlist", "Patiënten");
            phone.Item("list", 1).Tap("imgProfile");
            Assert.Contains("? actionsheet: Profielfoto [1) Foto maken] [2) Annuleren]", phone.Screen);
            // Answers the sheet, allows the permission, then gives the file path as the camera
            // result.
            phone.Answer("Foto maken").Answer("Allow").Answer(shot);
            Assert.Contains("imgProfile RoundedImageView bitmap 8 bytes", phone.Screen);

            // Once a photo is set the sheet offers viewing it, which opens the picture viewer with
            // the same bytes.
            phone.Tap("imgProfile").Answer("Foto bekijken");
            Assert.Contains("== PictureViewerView: Foto\ntools_toolbar Toolbar \"Foto\"\nimage ImageView bitmap 8 bytes", phone.Screen);

            // Opened again, the detail loads the photo from the server.
            Assert.Contains("imgProfile RoundedImageView bitmap 8 bytes", phone.Back().Back().Item("list", 1).Screen);
        }

        /// <summary>A server that answers the patient list with fixed patients and keeps what it was asked.</summary>
        public class PatientServer : DispatchProxy
        {
            /// <summary>
            /// One entry per request, in call order, holding its first two arguments as the active
            /// and own flags.
            /// </summary>
            public List<(bool Active, bool Own)> Asked = new List<(bool, bool)>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Every method called through the proxy is answered this way: the first two
                // arguments are read as bools and a new list of four patients is returned, one
                // with only an Id and one with only a DisplayName.
                Asked.Add(((bool)args[0], (bool)args[1]));
                var patients = new List<Patient> { new Patient { LastName = "Vries", Prefix = "de", FirstName = "Anna" }, new Patient { LastName = "Jansen", FirstName = "Hannah" }, new Patient { Id = "nameless" }, new Patient { DisplayName = "Bakker" } };
                return Task.FromResult(Result<List<Patient>>.SuccessResult(patients));
            }
        }

        [Fact]
        public async Task ListAsksWithTheSwitchesAndKeepsNamesHoldingTheSearchText()
        {
            // Builds only what the list view model needs: a fresh data folder, a new container, a
            // messenger and the proxy registered as the patient data service.
            StandIn.Phone.DataFolder = Directory.CreateTempSubdirectory().FullName;
            Mvx.IoCProvider = new MvxIoCProvider();
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            // DispatchProxy.Create returns the interface type, so the cast back gives the recorded
            // requests; the cast through object registers it under the interface.
            var server = DispatchProxy.Create<IPatientDataService, PatientServer>() as PatientServer;
            Mvx.IoCProvider.RegisterSingleton((IPatientDataService)(object)server);
            var list = new PatientListViewModel();

            // Default settings ask for (true, true); turning off active gives (false, true);
            // turning it back on with own off gives (true, false).
            await list.RefreshCommandImplementation();
            Settings.ShowActivePatients = false;
            await list.RefreshCommandImplementation();
            Settings.ShowActivePatients = true;
            Settings.ShowOwnPatients = false;
            await list.RefreshCommandImplementation();
            Assert.Equal(new[] { (true, true), (false, true), (true, false) }, server.Asked);
            // Without search text every named patient; with it, names holding it in any case.
            Assert.Equal(new[] { "Vries, de, Anna", "Jansen, Hannah", "Bakker" }, list.List.Select(p => p.DisplayName));
            // "ANN" matches the two names holding "ann" in any case and drops the third.
            list.Filter = "ANN";
            await list.RefreshCommandImplementation();
            Assert.Equal(new[] { "Vries, de, Anna", "Jansen, Hannah" }, list.List.Select(p => p.DisplayName));
        }

        [Fact]
        public void AbakusUserSeesNoGoalMeasurementOrJournalRows()
        {
            using var phone = SignedIn();
            // Set after sign-in but before the detail opens, so the detail is built with it on and
            // shows three rows only.
            Settings.IsAbakusUser = true;
            Open(phone, "patientlist", "Patiënten");
            var screen = phone.Item("list", 1).Screen;
            Assert.Contains("list MvxListView 3 items\n  [0] txtHeader TextView \"Notities\"", screen);
            Assert.Contains("[1] txtHeader TextView \"Volgende afspraak\"", screen);
            Assert.Contains("[2] txtHeader TextView \"Volgende Taak\"", screen);
            Assert.DoesNotContain("Hoofddoelen", screen);
            Assert.DoesNotContain("Volgende Meting", screen);
            Assert.DoesNotContain("Behandeljournaal", screen);
        }
    }
}
