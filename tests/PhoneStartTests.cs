/*
 * Checks the launcher's first screen for a new phone and for one started with a stored user, a
 * pincode and no pending activation.
 */
using System.Collections.Generic;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    public class PhoneStartTests
    {
        [Fact]
        public void LauncherShowsFirstLoginThenPincodeLoginForAStoredUser()
        {
            using (var phone = new PhoneHost())
            {
                Assert.StartsWith("== FirstLoginView", phone.Screen);
                Assert.Contains("txtUsername EditText", phone.Screen);
            }

            // These stored settings send the launcher to the pincode login instead.
            var stored = new Dictionary<string, string> { ["UserStored"] = "True", ["DeviceNeedsActivation"] = "False", ["UserPincode"] = "12345" };
            using (var phone = new PhoneHost(stored))
            {
                Assert.StartsWith("== LoginView", phone.Screen);
                Assert.Contains("txtField EditText", phone.Screen);
            }
        }
    }
}
