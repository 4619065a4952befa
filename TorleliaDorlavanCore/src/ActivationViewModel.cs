/*
 * Drives the device activation screen: the user types a numeric code, and the validate command
 * sends it to the auth service. On success it saves the current device info, clears the activation
 * flag in Settings and moves on to PIN setup. Cancel instead clears the stored auth tokens and
 * returns to the first login screen.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class ActivationViewModel : BaseViewModel
    {
        private string _activationCode = string.Empty;
        public string ActivationCode
        {
            get
            {
                return _activationCode;
            }

            set
            {
                // Any text that int.TryParse rejects becomes an empty string, including digits
                // beyond the int range such as "99999999999". Accepted text such as "0042" is
                // stored as typed, not normalized.
                if (!int.TryParse(value, out int activationCode))
                {
                    value = string.Empty;
                }

                _activationCode = value;
                RaisePropertyChanged(() => ActivationCode);
            }
        }

        public IMvxCommand ValidateCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    // Empty text and a code of 0 both raise the alert, so "000" is refused as
                    // well.
                    if (!int.TryParse(_activationCode, out int activationCode) || activationCode == 0)
                    {
                        await UserDialogs.Instance.AlertAsync("Voer de ontvangen activatiecode in.");
                        return;
                    }

                    // The device info is saved and the flag cleared only when HandleResult yields
                    // true for the activation call.
                    if (await HandleResult(Mvx.Resolve<IAuthDataService>().ActivateUser(activationCode)))
                    {
                        await SaveDevice();
                        Settings.DeviceNeedsActivation = false;
                        await NavigationService.Navigate<PincodeSetupViewModel>();
                    }

                    return;
                });
            }
        }
        
        public IMvxCommand CancelCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Mvx.Resolve<IDataService>().ClearAuthTokens();
                    NavigationService.Navigate<FirstLoginViewModel>();
                });
            }
        }

        public ActivationViewModel() : base()
        {
        }

        private async Task SaveDevice()
        {
            var device = await Mvx.Resolve<IDeviceInfoService>().GetCurrentDeviceInfo().GetDataOnSuccess();
            if (device != null)
            {
                await Mvx.Resolve<IDeviceInfoService>().SaveCurrentDeviceInfo(device);
            }
        }
    }

}
