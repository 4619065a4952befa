/*
 * Checks that the classic login screen's layout binds the password field both ways and wires the
 * login command: typing updates the view model, a view-model change made on the device thread
 * updates the field, and an empty password gives the alert.
 */
using Android.Widget;
using Torlelia.Dorlavan.Droid.Views;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    public class LayoutBindingTests
    {
        [Fact]
        public void ClassicLoginLayoutBindsFieldAndCommandBothWays()
        {
            using var phone = new PhoneHost();
            phone.Type("txtUsername", "jvdberg").Tap("btnNext");
            // The username step must leave ClassicLoginView on top, whose ViewModel the next
            // checks read directly.
            var view = Assert.IsType<ClassicLoginView>(phone.Device.TopActivity);
            Assert.Contains("lblUsername TextView \"jvdberg\"", phone.Screen);

            phone.Type("txtPassword", "geheim");
            Assert.Equal("geheim", view.ViewModel.Password);
            phone.Device.Run(() => view.ViewModel.Password = "anders");
            Assert.Equal("anders", phone.Device.Find<EditText>("txtPassword").Text);

            phone.Type("txtPassword", string.Empty).Tap("btnLogin");
            Assert.Contains("? alert: Voer een wachtwoord in en klik op Inloggen", phone.Screen);
        }
    }
}
