/*
 * Checks which first screen the app picks from stored sign-in settings: each call builds a fresh
 * IoC container with a messenger, sets the settings, initializes the app and resolves the
 * registered app start. Parallel test runs are turned off for the whole assembly because each case
 * replaces the global container and writes shared settings.
 */
using System.IO;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Core.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torlelia.Dorlavan.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartScreenFollowsTheStoredUser()
        {
            Assert.IsType<MvxAppStart<FirstLoginViewModel>>(StartWith());
            // A stored user still needing activation gets the terms screen, and an activated user
            // without a pincode gets pincode setup.
            Assert.IsType<MvxAppStart<TermsOfUseViewModel>>(StartWith(userStored: true));
            Assert.IsType<MvxAppStart<PincodeSetupViewModel>>(StartWith(userStored: true, activated: true));
            Assert.IsType<MvxAppStart<LoginViewModel>>(StartWith(userStored: true, activated: true, pincode: "12345"));
        }

        static IMvxAppStart StartWith(bool userStored = false, bool activated = false, string pincode = null)
        {
            // Each call points the data folder at a new empty temp directory, so files written by
            // an earlier call are not read back.
            StandIn.Phone.DataFolder = Directory.CreateTempSubdirectory().FullName;
            Mvx.IoCProvider = new MvxIoCProvider();
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            if (userStored)
            {
                Settings.UserStored = true;
                Settings.DeviceNeedsActivation = !activated;
                // A null pincode is stored as an empty string, and only the case with a real
                // pincode expects the login screen.
                Settings.UserPincode = pincode ?? string.Empty;
            }
            new App().Initialize();
            return Mvx.IoCProvider.Resolve<IMvxAppStart>();
        }
    }
}
