/*
 * Shows the terms-of-use document during onboarding and lets the user accept only once it has
 * loaded. UrlLoaded is a plain settable flag with no change notification. Accepting while it is
 * false shows an alert instead of moving on to activation. Cancelling clears the stored auth
 * tokens and returns to the first-login screen.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class TermsOfUseViewModel : BaseViewModel
    {
        public TermsOfUseViewModel()
        {
        }

        public string Url => "https://www.careapp.example/uploads/algemene-voorwaarden.pdf";

        public bool UrlLoaded { get; set; }


        public IMvxCommand AcceptCommand => new MvxCommand(() =>
                                                           {
                                                               if (!UrlLoaded)
                                                               {
                                                                   // The alert is not awaited, so the command returns
                                                                   // at once and navigation does not happen.
                                                                   UserDialogs.Instance.AlertAsync("U kunt de gebruikersvoowaarden pas accepteren zodra deze geladen is.");
                                                                   return;
                                                               }

                                                               NavigationService.Navigate<ActivationViewModel>();
                                                           });
        public IMvxCommand CancelCommand => new MvxCommand(() =>
        {
            // Tokens are cleared before navigating, so the first-login screen starts without the
            // previous session's credentials.
            MvvmCross.Mvx.Resolve<IDataService>().ClearAuthTokens();
            NavigationService.Navigate<FirstLoginViewModel>();
        });
    }
}
