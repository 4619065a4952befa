/*
 * Signs in with a username handed over in the context and a password typed on this screen. After a
 * successful sign-in it routes by device state. It first goes to the terms of use when the device
 * needs activation, then to pincode setup when no pincode is stored. Otherwise it opens the main
 * screen with the back stack cleared.
 */
using System;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class ClassicLoginViewModelContext
    {
        public string Username { get; set; }
    }
    public class ClassicLoginViewModel : BaseViewModel<ClassicLoginViewModelContext>
    {        
        string _password;

        public string Username => Argument.Username;

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// A new command is built on each read; an empty or null password only shows an alert and
        /// calls no service.
        /// </summary>
        public IMvxCommand LoginCommand => new MvxCommand(async () =>
        {
            if (string.IsNullOrEmpty(_password))
            {
                await UserDialogs.Instance.AlertAsync("Voer een wachtwoord in en klik op Inloggen");
                return;
            }
            else
            {
                // A false result leads to the wrong-credentials alert.
                var result = await HandleResult(Mvx.Resolve<IAuthDataService>().AuthenticateUser(Username, Password), true);
                if (result)
                {
                    AcceptTermsAndSetPin();

                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Gebruikersnaam of wachtwoord is onjuist.");
                }
            }

        });

        protected void AcceptTermsAndSetPin()
        {
            if (Settings.DeviceNeedsActivation)
            {
                NavigationService.Navigate<TermsOfUseViewModel>();
            }
            else if (string.IsNullOrEmpty(Settings.UserPincode))
            {
                NavigationService.Navigate<PincodeSetupViewModel>();
            }
            else
            {
                this.NavigateAndClearStack<MainViewModel>();
            }

        }
    }
}
