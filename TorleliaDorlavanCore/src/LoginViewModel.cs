/*
 * Unlocks the app with a pincode or a fingerprint before it enters the main screen. The
 * PincodeModel is given IsValidPincode and ContinueCommand. InitLogin hides the pincode input when
 * fingerprint is available and preferred, and hiding the input starts fingerprint authentication.
 * ContinueCommand checks that the server is reachable before it clears the stack to MainViewModel.
 */
using System;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using Plugin.LatestVersion;

namespace Torlelia.Dorlavan.Core
{
    public class LoginViewModel : BaseViewModel
    {
        public LoginViewModel()
        {
            // The setter below acts only on false, so the default of true set at the end of the
            // constructor shows the pincode input without starting fingerprint authentication.
            Pincode = new PincodeModel(5);
            Pincode.SetValidation(IsValidPincode, ContinueCommand);
            Pincode.SetPropertyChangedOnParentViewModel<LoginViewModel, PincodeModel>(this, () => Pincode);

            // Set the default to show the pincode input
            ShowPincodeInput = true;
        }

        protected override bool UseDefaultLogOutMessageHandler => false;

        public PincodeModel Pincode { get; set; }

        /// <summary>
        /// Example: fingerprint is available but the setting is off, so !(true &amp;&amp; false)
        /// gives true and the pincode input stays. With both true the result is false, and the
        /// setter then launches authentication.
        /// </summary>
        public async void InitLogin()
        {
            // Check if fingerprint login is possible
            bool fingerprintPossible = await Mvx.Resolve<Plugin.Fingerprint.Abstractions.IFingerprint>().IsAvailableAsync();

            // If preferred show fingerpint by default
            ShowPincodeInput = !(fingerprintPossible && Helpers.Settings.UseFingerprintLogin);
        }

        private bool IsValidPincode(PincodeModel pincode)
        {
            // An incomplete entry returns false without a message so typing can go on; only a full
            // entry that differs from the stored pincode shows the alert.
            if (!pincode.IsFilled)
            {
                return false;
            }

            if (pincode.Value != Helpers.Settings.UserPincode)
            {
                ShowInvalidMessage();
                return false;
            }

            return true;
        }

        private void ShowInvalidMessage()
        {
            InvokeOnMainThread(async () =>
            {
                await UserDialogs.Instance.AlertAsync("Incorrecte pincode");
                // The entry is cleared only after the alert has been dismissed.
                Pincode.Value = string.Empty;
            });
        }

        public void FingerprintFinished(bool success)
        {
            if (success)
            {
                // A successful fingerprint goes through the same ContinueCommand as a valid
                // pincode, so the server check still applies.
                ContinueCommand.Execute();
            }
            else
            {
                ShowPincodeInput = true;
            }
        }

        bool _showPincodeInput;
        public bool ShowPincodeInput
        {
            get => _showPincodeInput;
            set
            {
                // Every false assignment starts a new authentication, even a repeated one, because
                // the call does not depend on whether SetProperty changed the value.
                SetProperty(ref _showPincodeInput, value);

                // Start authentication automatically (not when the pincode input is visible)
                if (!value)
                {
                    StartFingerPrintAccess();
                }
            }
        }

        private void StartFingerPrintAccess()
        {
            InvokeOnMainThread(async () =>
            {
                var fingerprint = Mvx.Resolve<Plugin.Fingerprint.Abstractions.IFingerprint>();
                var request = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Inloggen met vingerafdruk", "Inloggen")
                {
                    CancelTitle = "Annuleren",
                    FallbackTitle = "Gebruik pincode"
                };
                var result = await fingerprint.AuthenticateAsync(request);

                // A failure or cancellation passes false, which sets the input back to true and so
                // does not restart authentication.
                FingerprintFinished(result.Authenticated);
            });
        }

        public IMvxCommand ContinueCommand =>
            new MvxAsyncCommand(async () =>
            {
                // Reset the time out timer timestamp
                TimeOutHelper.Instance.ReportActivity();

                // Check Service status
                if (!await HandleResult(Mvx.Resolve<IDataService>().GetServiceIsAvailable(), true, "De Dorlavan server lijkt onbereikbaar. Probeer het later opnieuw of neem contact op met Customer Support: 012-345 67 89"))
                {
                    // When the server is unreachable, the entry is cleared so the pincode must be
                    // typed again, and no navigation happens.
                    Pincode.Value = string.Empty;
                    return;
                }

                // Hide the message and move on to the main view
                InvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                });

                NavigateAndClearStack<MainViewModel>();
            });

        public IMvxCommand SettingsCommand =>
            new MvxCommand(() =>
            {
                NavigationService.Navigate<LoginSettingsViewModel>();
            });

        public override void OnViewShow()
        {
            base.OnViewShow();
            CheckIfIsLatestVersion();
        }

        public Action<bool> ShowUpdateAppIndicator { get; set; }

        private async System.Threading.Tasks.Task CheckIfIsLatestVersion()
        {
            try
            {
                bool isLatestVersion = await CrossLatestVersion.Current.IsUsingLatestVersion();
                // This is the same update check as on the settings screen, reported through
                // ShowUpdateAppIndicator; an exception counts as up to date.
                ShowUpdateAppIndicator?.Invoke(!isLatestVersion);
            }
            catch (Exception)
            {
                ShowUpdateAppIndicator?.Invoke(false);
            }
        }
    }
}
