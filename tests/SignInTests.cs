using System;
using System.Collections.Generic;
using System.Threading;
using MvvmCross;
using MvvmCross.Navigation;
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
        /// <summary>Waits for text that comes after a delay the UI does not count as work (e.g. the drawer's closing).</summary>
        static string WaitFor(Device device, string text)
        {
            var screen = device.Screen();
            for (var i = 0; i < 100 && !screen.Contains(text); i++)
            {
                Thread.Sleep(100);
                screen = device.Screen();
            }
            Assert.Contains(text, screen);
            return screen;
        }

        static PhoneHost Alert(PhoneHost phone, string message)
        {
            Alert(phone.Device, message);
            return phone;
        }

        static void Alert(Device device, string message)
        {
            WaitFor(device, "? alert: " + message);
            device.Answer("OK");
        }

        static string ActivationCode(PhoneHost phone) => phone.Api.ActivationCode(Settings.DeviceId).ToString();

        /// <summary>Signs jvdberg in on a new device up to the pincode setup.</summary>
        static PhoneHost ToPincodeSetup(PhoneHost phone)
        {
            phone.Type("txtUsername", "jvdberg").Tap("btnNext").Type("txtPassword", "Welkom01").Tap("btnLogin").Tap("btnAccept");
            return phone.Type("txtActivationCode", ActivationCode(phone)).Tap("btnActivate");
        }

        /// <summary>The whole first sign-in with pincode 12345, without the fingerprint, to the main screen.</summary>
        static PhoneHost ToMain(PhoneHost phone)
        {
            ToPincodeSetup(phone).Type("txtField", "12345").Type("txtField", "12345").Tap("btnDoNotUseFingerprint");
            WaitFor(phone.Device, "== MainView: Agenda");
            return phone;
        }

        /// <summary>The app started again on the same phone: a new process has no access token in memory.</summary>
        static Device Restart(PhoneHost phone)
        {
            phone.Device.Dispose();
            Settings.AccessToken = null;
            var device = new Device(phone.DataFolder);
            device.Start(typeof(MainApplication));
            return device;
        }

        [Fact]
        public void FirstSignInWithPassword()
        {
            using var phone = new PhoneHost();
            Alert(phone.Tap("btnNext"), "Voer een gebruikersnaam in en klik op volgende");
            Alert(phone.Type("txtUsername", "nobody").Tap("btnNext"), "Deze gebruikersnaam is onbekend.");
            phone.Type("txtUsername", "jvdberg").Device.Enter("txtUsername");
            Assert.StartsWith("== ClassicLoginView", phone.Screen);
            Alert(phone.Tap("btnLogin"), "Voer een wachtwoord in en klik op Inloggen");
            // The server's own message comes first, then the screen's.
            Alert(Alert(phone.Type("txtPassword", "Welkom02").Tap("btnLogin"), "Gebruikersnaam of wachtwoord is onjuist."), "Gebruikersnaam of wachtwoord is onjuist.");
            phone.Type("txtPassword", "Welkom01").Tap("btnLogin");
            Assert.StartsWith("== TermsOfUseView", phone.Screen);
        }

        [Fact]
        public void FirstSignInOfADirectoryUser()
        {
            using var phone = new PhoneHost();
            phone.Type("txtUsername", "smeijer").Tap("btnNext");
            Assert.Contains("? sign-in: Sign-in page for smeijer", phone.Screen);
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
            phone.LongTap("imgLogo").Answer("1337").Answer("Aanpassen");
            Assert.Contains($"? prompt: BaseUrl / Current: '{phone.Api.Address}'", phone.Screen);
            var address = phone.Api.Address.TrimEnd('/');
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
    }
}
