/*
 * Runs an interactive MSAL sign-in. The sign-in uses the injected IPublicClientApplication and the
 * scopes from Constants. Login builds the token request from the username and passes it through
 * HandlePlatformSpecific. It then executes the request and returns the AuthenticationResult.
 * Subclasses override that hook to add platform-specific options before execution.
 */
using Microsoft.Identity.Client;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers.AzureAdB2c;

namespace Torlelia.Dorlavan.Core.Services.Interfaces
{
    public class AzureAdB2CLoginService : IAzureAdB2cLoginService
    {
        private readonly IPublicClientApplication publicClientApplication;

        public AzureAdB2CLoginService(IPublicClientApplication publicClientApplication)
        {
            this.publicClientApplication = publicClientApplication;
        }

        public async Task<AuthenticationResult> Login(string username)
        {
            // The pattern is unanchored and case-sensitive, so it can match anywhere in the
            // string. "x61234ab" matches (6, four digits, letters), but "61234AB" and "6123a" do
            // not.
            bool isAbakusUser = Regex.IsMatch(username, @"6\d{4}[a-z]+");

            // No prompt is forced. The username goes both as a login hint and as an extra query
            // parameter, alongside the theme chosen above.
            var builder = publicClientApplication
              .AcquireTokenInteractive(Constants.Scopes)
              .WithPrompt(Prompt.NoPrompt)
              .WithExtraQueryParameters(new Dictionary<string, string>
              {
                  { "user", username },
                  { "theme", isAbakusUser ? "abakuscompleet" : "incuraepd" },
              })
              .WithLoginHint(username);

            return await HandlePlatformSpecific(builder).ExecuteAsync();
        }

        /// <summary>
        /// The base version returns the builder unchanged, so without an override Login executes
        /// the request exactly as built.
        /// </summary>
        protected virtual AcquireTokenInteractiveParameterBuilder HandlePlatformSpecific(AcquireTokenInteractiveParameterBuilder builder)
        {
            return builder;
        }
    }
}
