/*
 * Asks the user once whether to use fingerprint login: UseFingerprintCommand switches it on only
 * after a successful fingerprint check, DoNotUseFingerprintCommand switches it off, and both then
 * make MainViewModel the only screen on the stack.
 */
using System;
using MvvmCross.Commands;
using Plugin.Fingerprint.Abstractions;
using Torlelia.Dorlavan.Core.Helpers;
using Microsoft.AppCenter.Analytics;
using MvvmCross;

namespace Torlelia.Dorlavan.Core {
    public class FingerprintSetupViewModel : BaseViewModel {
        public FingerprintSetupViewModel() {
        }

        public IMvxCommand UseFingerprintCommand => new MvxCommand(async () => {
            var fingerprint = Mvx.Resolve<IFingerprint>();

            var request = new AuthenticationRequestConfiguration("Plaats uw vinger", "Inloggen") {
                CancelTitle = "Annuleren",
                FallbackTitle = "Gebruik pincode"
            };

            var res = await fingerprint.AuthenticateAsync(request);
            // A failed or cancelled check changes nothing and leaves this screen open.
            if(res.Authenticated) {
                Analytics.TrackEvent("Event_Settings_TurnFingerprintOn");
                Settings.UseFingerprintLogin = true;
                NavigateAndClearStack<MainViewModel>();
            }
        });

        public IMvxCommand DoNotUseFingerprintCommand => new MvxCommand(() => {
            Analytics.TrackEvent("Event_Settings_TurnFingerprintOff");
            Settings.UseFingerprintLogin = false;
            NavigateAndClearStack<MainViewModel>();
        });
    }
}
