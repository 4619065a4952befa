/*
 * Starts sign-in from a username. NextCommand asks the server what kind of account it is: unknown
 * names are rejected, Azure AD B2C accounts sign in through MSAL and the returned id token is
 * passed to IAuthDataService, and other accounts move to ClassicLoginViewModel carrying the
 * username. After a successful B2C sign-in AcceptTermsAndSetPin picks the next screen from the
 * stored settings. A demo login and a password-gated switch of the server endpoint are also
 * offered.
 */
using System;
using MvvmCross.Commands;
using Acr.UserDialogs;
using Torlelia.Dorlavan.Core.Helpers;
using MvvmCross;
using Microsoft.Identity.Client;
using Torlelia.Dorlavan.Core.Services.Interfaces;
using Microsoft.AppCenter.Crashes;

namespace Torlelia.Dorlavan.Core {
    public class FirstLoginViewModel : BaseViewModel 
    {
        private readonly IGeneralDataService generalDataService;
        private readonly IAzureAdB2cLoginService b2cLoginService;
        private readonly IAuthDataService authDataService;

        protected override bool UseDefaultLogOutMessageHandler => false;

        public FirstLoginViewModel(IGeneralDataService generalDataService, IAzureAdB2cLoginService b2cLoginService, IAuthDataService authDataService) {
            this.generalDataService = generalDataService;
            this.b2cLoginService = b2cLoginService;
            this.authDataService = authDataService;
        }

        private string _username;
        public string Username {
            get {
                return _username;
            }
            set {
                SetProperty(ref _username, value);
            }
        }

        /// <summary>
        /// Start NextCommand
        /// First try AzureAdB2c login, revert to classic when needed
        /// </summary>
        public IMvxCommand NextCommand => new MvxCommand(async () =>
        {
            // An empty name stops here, before any server call.
            if(String.IsNullOrEmpty(_username)) {
                await UserDialogs.Instance.AlertAsync("Voer een gebruikersnaam in en klik op volgende", null, null, null);
                return;
            }

            var isAzureAdB2cUser = await this.HandleResult(generalDataService.UserIsAzureAdBtc(_username));
            
            // The lookup yields true, false or null; a null answer, whatever its cause, is
            // reported as an unknown username.
            if(!isAzureAdB2cUser.HasValue) {
                await UserDialogs.Instance.AlertAsync("Deze gebruikersnaam is onbekend.");
                return;
            }
                
            if(isAzureAdB2cUser.Value) {
                try {
                    string idToken = (await b2cLoginService.Login(Username)).IdToken;

                    if(await HandleResult(authDataService.AuthenticateB2CUser(idToken))) {
                        AcceptTermsAndSetPin();
                    }
                }
                catch(MsalClientException ex) {

                    //user cancelled the login
                    if(ex.ErrorCode == "authentication_canceled") {
                        return;
                    }

                    // Any other MSAL client error is shown to the user and sent to crash
                    // reporting, and the user stays on this screen.
                    UserDialogs.Instance.Alert("Er is iets mis gegaan bij het inloggen. Neem contact op met customer support indien het probleem aanhoudt.");
                    Crashes.TrackError(ex);
                }
            }
            else {
                await NavigationService.Navigate<ClassicLoginViewModel, ClassicLoginViewModelContext>(new ClassicLoginViewModelContext() { Username = Username });
            }
        });

        /// <summary>
        /// The checks run in order: a device still needing activation goes to the terms screen
        /// first, then a missing PIN leads to PIN setup, and only with both done does MainViewModel
        /// replace the stack.
        /// </summary>
        protected void AcceptTermsAndSetPin() {
            if(Settings.DeviceNeedsActivation) {
                NavigationService.Navigate<TermsOfUseViewModel>();
                return;
            }

            if(String.IsNullOrEmpty(Settings.UserPincode)) {
                NavigationService.Navigate<PincodeSetupViewModel>();
                return;
            }

            NavigateAndClearStack<MainViewModel>();
        }
        //End NextCommand

        public IMvxCommand LoginDemoCommand => new MvxCommand(async () => {
            if(await HandleResult(Mvx.Resolve<IAuthDataService>().AuthenticateDemoUser())) {
                // Unlike AcceptTermsAndSetPin, a device that still needs activation gets no
                // navigation here at all.
                if(Settings.DeviceNeedsActivation) {
                    return;
                }

                if(String.IsNullOrEmpty(Settings.UserPincode)) {
                    NavigationService.Navigate<PincodeSetupViewModel>();
                }
                else {
                    NavigateAndClearStack<MainViewModel>();
                }
            }
        });

        public IMvxCommand DemoLongPressAction => new MvxCommand(async () => {
            var res = await UserDialogs.Instance.PromptAsync("Password");
            // The environment menu opens only for a fixed password entered in the prompt.
            if(res.Ok && res.Value.ToLower().Equals("1337"))
            {
                // Production and Test set both the endpoint and its type; Aanpassen changes only
                // the endpoint and leaves EndpointType as it was.
                var ans = await UserDialogs.Instance.ActionSheetAsync("Kies omgeving","Annuleren",null,null, "Productie", "Test", "Aanpassen");
                switch(ans) {
                    case "Productie":
                        Settings.ServerEndpoint = "https://mobile-api.vendor.example/";
                        Settings.EndpointType = Settings.EndpointTypeEnum.Production;
                        break;
                    case "Test":
                        Settings.ServerEndpoint = "https://mobile-api-test.vendor.example/";
                        Settings.EndpointType = Settings.EndpointTypeEnum.Test;
                        break;
                    case "Aanpassen":
                        var res2 = await UserDialogs.Instance.PromptAsync($"BaseUrl\nCurrent: '{Settings.ServerEndpoint}'");
                        // Only a whole http or https address is taken; anything else keeps the current one.
                        if(res2.Ok && Uri.TryCreate(res2.Value, UriKind.Absolute, out var baseUrl) && (baseUrl.Scheme == Uri.UriSchemeHttps || baseUrl.Scheme == Uri.UriSchemeHttp))
                        {
                            Settings.ServerEndpoint = res2.Value;
                        }
                        break;
                }
                // The HTTP client is reset after any answer of the sheet, cancel included.
                Mvx.IoCProvider.Resolve<IDataService>().ResetHttpClient();
            }
        });
    }
}
