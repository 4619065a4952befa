/*
 * Supplies the Android step for interactive MSAL sign-in. It overrides the HandlePlatformSpecific
 * hook, which receives an interactive-token builder, and attaches the current foreground activity
 * as parent so the sign-in UI can be launched from it.
 */
using Microsoft.Identity.Client;
using Torlelia.Dorlavan.Core.Services.Interfaces;

namespace Torlelia.Dorlavan.Droid.Services
{
    class AndroidAzureAdB2CLoginService : AzureAdB2CLoginService
    {
        public AndroidAzureAdB2CLoginService(IPublicClientApplication publicClientApplication) : base(publicClientApplication)
        {

        }

        protected override AcquireTokenInteractiveParameterBuilder HandlePlatformSpecific(AcquireTokenInteractiveParameterBuilder builder)
        {
            return builder.WithParentActivityOrWindow(Xamarin.Essentials.Platform.CurrentActivity);
        }
    }
}
