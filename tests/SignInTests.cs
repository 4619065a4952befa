using System;
using System.Collections.Generic;
using System.Threading;
using MvvmCross;
using MvvmCross.Navigation;
using Plugin.Fingerprint;
using Plugin.LatestVersion;
using StandIn;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Core.Helpers;
using Torlelia.Dorlavan.Droid;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>The sign-in jobs, from the first screen to the main screen and back, on the phone against the API stand-in.</summary>
    public class SignInTests
    {

        /// <summary>
        /// Returns the phone so calls can nest: Alert(Alert(p, a), b) waits for alert a, confirms
        /// it, then expects alert b right after.
        /// </summary>
        static PhoneHost Alert(PhoneHost phone, string message)
        {
            Alert(phone.Device, message);
            return phone;
        }

        static void Alert(Device device, string message)
        {
            // Blocks until the screen shows the alert line, then answers OK so the next step works
            // on the screen underneath it.
            PhoneHost.WaitFor(device, "? alert: " + message);
            device.Answer("OK");
        }

        static string ActivationCode(PhoneHost phone) => phone.Api.ActivationCode(Settings.DeviceId).ToString();

        /// <summary>Signs jvdberg in on a new device up to the pincode setup.</summary>
        static PhoneHost ToPincodeSetup(PhoneHost phone)
        {
            // Username first, password on the next screen, then accepting the terms leads to the
            // activation screen.
            phone.Type("txtUsername", "jvdberg").Tap("btnNext").Type("txtPassword", "Welkom01").Tap("btnLogin").Tap("btnAccept");
            return phone.Type("txtActivationCode", ActivationCode(phone)).Tap("btnActivate");
        }

        /// <summary>The whole first sign-in with pincode 12345 on a phone without a fingerprint sensor, to the main screen.</summary>
        static PhoneHost ToMain(PhoneHost phone)
        {
            // Without a sensor, the second pincode entry goes straight to the main screen with no
            // fingerprint setup step; the finally puts the shared flag back even if the wait
            // fails.
            CrossFingerprint.Current.Available = false;
            try
            {
                // The first entry sets the pincode and the second confirms it on the validation
                // screen.
                ToPincodeSetup(phone).Type("txtField", "12345").Type("txtField", "12345");
                PhoneHost.WaitFor(phone.Device, "== MainView: Agenda");
            }
            finally
            {
                CrossFingerprint.Current.Available = true;
            }
            return phone;
        }

        /// <summary>The app started again on the same phone: a new process has no access token in memory.</summary>
        static Device Restart(PhoneHost phone)
        {
            // Only the access token is cleared, so the stored user, pincode and refresh token are
            // still there for the new app.
            phone.Device.Dispose();
            Settings.AccessToken = null;
            // The same DataFolder carries stored data over; the caller owns the returned device
            // and must dispose it, because disposing the PhoneHost does not reach it.
            var device = new Device(phone.DataFolder);
            device.Start(typeof(MainApplication));
            return device;
        }

        [Fact]
        public void FirstSignInWithPassword()
        {
            using var phone = new PhoneHost();
            // Next with an empty username gives the first alert.
            Alert(phone.Tap("btnNext"), "Voer een gebruikersnaam in en klik op volgende");
            Alert(phone.Type("txtUsername", "nobody").Tap("btnNext"), "Deze gebruikersnaam is onbekend.");
            // The Enter key on the username field moves to the password screen just as btnNext
            // does.
            phone.Type("txtUsername", "jvdberg").Device.Enter("txtUsername");
            Assert.StartsWith("== ClassicLoginView", phone.Screen);
            Alert(phone.Tap("btnLogin"), "Voer een wachtwoord in en klik op Inloggen");
            // The server's own message comes first, then the screen's.
            Alert(Alert(phone.Type("txtPassword", "Welkom02").Tap("btnLogin"), "Gebruikersnaam of wachtwoord is onjuist."), "Gebruikersnaam of wachtwoord is onjuist.");
            phone.Type("txtPassword", "Welkom01").Tap("btnLogin");
            Assert.StartsWith("== TermsOfUseView", phone.Screen);

            // A blocked user is told so by the server's message.
            phone.Tap("btnCancel").Type("txtUsername", "pdekker").Tap("btnNext").Type("txtPassword", "Welkom02").Tap("btnLogin");
            // The server's message for the blocked user comes first, then the screen's own
            // message.
            Alert(Alert(phone, "Het gebruik van de app is uitgeschakeld."), "Gebruikersnaam of wachtwoord is onjuist.");
        }

        [Fact]
        public void FirstSignInOfADirectoryUser()
        {
            using var phone = new PhoneHost();
            // This user gets a sign-in page prompt instead of the password screen.
            phone.Type("txtUsername", "smeijer").Tap("btnNext");
            Assert.Contains("? sign-in: Sign-in page for smeijer", phone.Screen);
            // Cancelling leaves no prompt open; a retry that answers continue reaches the terms
            // and stores the user.
            phone.Answer("cancel");
            Assert.StartsWith("== FirstLoginView", phone.Screen);
            Assert.DoesNotContain("? ", phone.Screen);
            phone.Tap("btnNext").Answer("continue");
            Assert.StartsWith("== TermsOfUseView", phone.Screen);
            Assert.True(Settings.UserStored);
        }

        [Fact]
        public void DemoSignInAfterPointingTheAppAtAnotherServer()
        {
            using var phone = new PhoneHost();
            // Only a whole web address is taken.
            phone.LongTap("imgLogo").Answer("1337").Answer("Aanpassen").Answer("mobile-api.elders");
            Assert.Equal(phone.Api.Address, Settings.ServerEndpoint);
            phone.LongTap("imgLogo").Answer("1337").Answer("Aanpassen");
            Assert.Contains($"? prompt: BaseUrl / Current: '{phone.Api.Address}'", phone.Screen);
            var address = phone.Api.Address.TrimEnd('/');
            // Demo goes straight to pincode setup, with no terms or activation.
            phone.Answer(address).Tap("btnDemo");
            Assert.Equal(address, Settings.ServerEndpoint);
            Assert.StartsWith("== PincodeSetupView", phone.Screen);
            // A wrong password shows no choice of server.
            phone.Back().LongTap("imgLogo").Answer("1234");
            Assert.DoesNotContain("? ", phone.Screen);
        }

        [Fact]
        public void TermsOfUseAreAcceptedOnlyOnceLoaded()
        {
            using var phone = new PhoneHost();
            phone.Type("txtUsername", "jvdberg").Tap("btnNext").Type("txtPassword", "Welkom01").Tap("btnLogin");
            Assert.Contains("wvTos WebView https://docs.google.com/gview?toolbar=hide&embedded=true&url=https%3A%2F%2Fwww.careapp.example", phone.Screen);
            phone.Tap("btnCancel");
            Assert.StartsWith("== FirstLoginView", phone.Screen);
            // Cancelling the terms does not store the user.
            Assert.False(Settings.UserStored);

            // Accept tapped as soon as the screen is there, before the page has finished.
            phone.Device.Run(() =>
            {
                Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TermsOfUseViewModel>();
                Device.Post(() => phone.Device.Find<Android.Widget.Button>("btnAccept").PerformClick());
            });
            Alert(phone, "U kunt de gebruikersvoowaarden pas accepteren zodra deze geladen is.");
            phone.Tap("btnAccept");
            Assert.StartsWith("== ActivationView", phone.Screen);
        }

        [Fact]
        public void DeviceActivationWithTheCodeTheServerSent()
        {
            using var phone = new PhoneHost();
            phone.Type("txtUsername", "jvdberg").Tap("btnNext").Type("txtPassword", "Welkom01").Tap("btnLogin").Tap("btnAccept");
            Alert(phone.Tap("btnActivate"), "Voer de ontvangen activatiecode in.");
            // A wrong code leaves the device still needing activation, as the next assert checks.
            Alert(phone.Type("txtActivationCode", ActivationCode(phone) + "1").Tap("btnActivate"), "Activatie code niet (langer) geldig.");
            Assert.True(Settings.DeviceNeedsActivation);
            phone.Type("txtActivationCode", ActivationCode(phone)).Tap("btnActivate");
            Assert.StartsWith("== PincodeSetupView", phone.Screen);
            Assert.False(Settings.DeviceNeedsActivation);
        }

        [Fact]
        public void PincodeSetupThenFingerprintSetup()
        {
            using var phone = new PhoneHost();
            ToPincodeSetup(phone).Type("txtField", "12345");
            Assert.StartsWith("== PincodeValidationView", phone.Screen);
            // A pincode that doesn't match shows an alert and clears the field, and the flow stays
            // on the validation screen.
            Alert(phone.Type("txtField", "12346"), "Voer nogmaals dezelfde pincode in");
            Assert.Contains("txtField EditText \"\"", phone.Screen);
            phone.Type("txtField", "12345");
            Assert.StartsWith("== FingerprintSetupView", phone.Screen);
            // The answer other finger is a failed scan, so the flow stays on fingerprint setup;
            // touch succeeds and finishes the sign-in.
            phone.Tap("btnUseFingerprint").Answer("other finger");
            Assert.StartsWith("== FingerprintSetupView", phone.Screen);
            phone.Tap("btnUseFingerprint").Answer("touch");
            PhoneHost.WaitFor(phone.Device, "== MainView: Agenda");
            Assert.Equal("12345", Settings.UserPincode);
            Assert.True(Settings.UseFingerprintLogin);
        }

        [Fact]
        public void SigningInAgainAfterARestart()
        {
            using var phone = new PhoneHost();
            ToPincodeSetup(phone).Type("txtField", "12345").Type("txtField", "12345").Tap("btnUseFingerprint").Answer("touch");
            // A store version above the installed 1.0 makes the update notice appear after the
            // restart.
            CrossLatestVersion.Current.StoreVersion = "2.0";
            try
            {
                var device = Restart(phone);
                // With fingerprint login on, the restarted app asks for the finger first.
                var screen = PhoneHost.WaitFor(device, "? fingerprint: Inloggen met vingerafdruk");
                Assert.Contains("imgAppUpdateNotification ImageView", screen);
                // A failed scan falls back to the pincode, where a wrong pincode gives an alert
                // and the right one signs in.
                device.Answer("other finger");
                Assert.Contains("txtDescription TextView \"Geef uw pincode op om in te loggen\"", device.Screen());
                device.Type("txtField", "54321");
                Alert(device, "Incorrecte pincode");
                device.Type("txtField", "12345");
                PhoneHost.WaitFor(device, "== MainView: Agenda");

                // A second restart with a good scan signs straight in.
                device = Restart(phone);
                PhoneHost.WaitFor(device, "? fingerprint:");
                device.Answer("touch");
                PhoneHost.WaitFor(device, "== MainView: Agenda");

                // Log out after a visit to another screen of the menu asks for the finger once.
                device.Menu("tasks");
                PhoneHost.WaitFor(device, "== MainView: Taken");
                device.Menu("logoff");
                PhoneHost.WaitFor(device, "? fingerprint:");
                // Cancel closes the fingerprint prompt without reopening it, leaving the pincode
                // login.
                device.Answer("cancel");
                Assert.DoesNotContain("? fingerprint:", device.Screen());

                // The server check: an unreachable server keeps the person on the pincode login.
                phone.Api.StopAsync().Wait();
                device.Type("txtField", "12345");
                Alert(device, "De Dorlavan server lijkt onbereikbaar.");
                Assert.StartsWith("== LoginView", device.Screen());
                // This device comes from Restart and is not disposed with the phone.
                device.Dispose();
            }
            finally
            {
                CrossLatestVersion.Current.StoreVersion = null;
            }
        }

        [Fact]
        public void PreLoginSettingsOfferTheUpdateAndUnlinkTheDevice()
        {
            using var phone = new PhoneHost();
            ToMain(phone);
            CrossLatestVersion.Current.StoreVersion = "2.0";
            // Declared outside the try so the device can still be used after the store version is
            // reset.
            Device device;
            try
            {
                // The settings screen is reached from the login screen of the restarted app.
                device = Restart(phone);
                device.Tap("btnSettings");
                var screen = device.Screen();
                Assert.Contains("lblVersion TextView \"Version: 1.0\"", screen);
                Assert.Contains("btnUpdateApp Button", screen);
                device.Tap("btnUpdateApp");
                Assert.Contains("shown: opened: app store page of the app", device.Screen());
            }
            finally
            {
                CrossLatestVersion.Current.StoreVersion = null;
            }
            // Answering Nee keeps the settings screen; Ja unlinks the device, clears the stored
            // user and empties the pincode.
            device.Tap("btnLogOff");
            device.Answer("Nee");
            Assert.StartsWith("== LoginSettingsView", device.Screen());
            device.Tap("btnLogOff");
            device.Answer("Ja");
            Assert.StartsWith("== FirstLoginView", device.Screen());
            Assert.False(Settings.UserStored);
            Assert.Equal(string.Empty, Settings.UserPincode);

            // The server forgot the device, so signing in again needs a new activation.
            device.Type("txtUsername", "jvdberg");
            device.Tap("btnNext");
            device.Type("txtPassword", "Welkom01");
            device.Tap("btnLogin");
            Assert.StartsWith("== TermsOfUseView", device.Screen());
            device.Dispose();
        }

        [Fact]
        public void StayingSignedInUntilLoggedOffOrIdle()
        {
            using var phone = new PhoneHost();
            ToMain(phone);
            // One pending upload with Idle status makes the log off ask for confirmation and name
            // 1 item.
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpsertMediaItem(new MediaItemStorage { Status = MediaUploadStatus.Idle, Patient = new Patient { Id = "2001" } });
            phone.Menu("logoff");
            PhoneHost.WaitFor(phone.Device, "? confirm: Er is nog 1 item dat geüpload moet worden. Wilt u toch uitloggen?");
            phone.Answer("Nee");
            Assert.StartsWith("== MainView", phone.Screen);
            phone.Menu("logoff");
            PhoneHost.WaitFor(phone.Device, "? confirm:");
            phone.Answer("Ja");
            // Ja logs out to the pincode login, not the first screen, because the user stays
            // stored.
            PhoneHost.WaitFor(phone.Device, "== LoginView");

            phone.Type("txtField", "12345");
            PhoneHost.WaitFor(phone.Device, "== MainView: Agenda");
            Assert.Equal("12345", Settings.UserPincode);
            // Moves the last activity one minute past the limit; if AutoLogOffTimespan is 15, the
            // stamp is 16 minutes back. The next navigation then lands on LoginView. Format O
            // round-trips the date.
            Settings.ActivityTimeStamp = DateTime.Now.AddMinutes(-Settings.AutoLogOffTimespan - 1).ToString("O");
            phone.Menu("tasks");
            PhoneHost.WaitFor(phone.Device, "== LoginView");
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedOnceARefusedRefreshOrA403LogsOutCleanly()
        {
            using (var phone = ToMain(new PhoneHost()))
            {
                var data = Mvx.IoCProvider.Resolve<IGeneralDataService>();
                var grants = phone.Api.RefreshGrants;
                // An expired token costs exactly one refresh, and the second call uses the new
                // token, so the count stays at one more.
                Settings.AccessToken = "expired";
                Assert.True(data.GetSubCompanies().Result.Success);
                Assert.Equal(grants + 1, phone.Api.RefreshGrants);
                Assert.True(data.GetSubCompanies().Result.Success);
                Assert.Equal(grants + 1, phone.Api.RefreshGrants);

                Settings.AccessToken = "expired";
                // A refresh token the server doesn't know makes the call fail and logs out to the
                // first screen, clearing the user, pincode and refresh token.
                Settings.RefreshToken = "unknown";
                Assert.False(data.GetSubCompanies().Result.Success);
                PhoneHost.WaitFor(phone.Device, "== FirstLoginView");
                Assert.False(Settings.UserStored);
                Assert.Equal(string.Empty, Settings.UserPincode);
                Assert.Equal(string.Empty, Settings.RefreshToken);
            }

            using (var phone = ToMain(new PhoneHost()))
            {
                // A new phone with the user blocked on the server: the refused call also ends on
                // the first screen with the user and pincode cleared.
                phone.Api.SetBlocked("jvdberg", true);
                Assert.False(Mvx.IoCProvider.Resolve<IGeneralDataService>().GetSubCompanies().Result.Success);
                PhoneHost.WaitFor(phone.Device, "== FirstLoginView");
                Assert.False(Settings.UserStored);
                Assert.Equal(string.Empty, Settings.UserPincode);
            }
        }
    }
}
