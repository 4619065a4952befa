// Stand-in for the sign-in service as Microsoft.Identity.Client shows it: the interactive sign-in
// page is put to the phone's user for the login hint; on continue it returns an unsigned id token
// naming that user, on cancel it throws MsalClientException authentication_canceled.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace Microsoft.Identity.Client
{
    /// <summary>
    /// The builder ignores the prompt in this stub, unlike MSAL, where ForceLogin asks for
    /// credentials again.
    /// </summary>
    public enum Prompt { NoPrompt, SelectAccount, ForceLogin }

    public class MsalClientException : Exception
    {
        public MsalClientException(string errorCode, string errorMessage) : base(errorMessage) => ErrorCode = errorCode;

        public string ErrorCode { get; }
    }

    public class AuthenticationResult
    {
        public string IdToken { get; set; }
    }

    public interface IPublicClientApplication
    {
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    }

    public class PublicClientApplicationBuilder
    {
        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder();

        /// <summary>
        /// The authority and redirect URI are ignored in this stub, unlike MSAL, which sends the
        /// sign-in to them.
        /// </summary>
        public PublicClientApplicationBuilder WithB2CAuthority(string authority) => this;

        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;

        public IPublicClientApplication Build() => new PublicClientApplication();
    }

    class PublicClientApplication : IPublicClientApplication
    {
        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new AcquireTokenInteractiveParameterBuilder();
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        string loginHint;

        public AcquireTokenInteractiveParameterBuilder WithPrompt(Prompt prompt) => this;

        public AcquireTokenInteractiveParameterBuilder WithExtraQueryParameters(Dictionary<string, string> parameters) => this;

        public AcquireTokenInteractiveParameterBuilder WithLoginHint(string loginHint)
        {
            this.loginHint = loginHint;
            return this;
        }

        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;

        public async Task<AuthenticationResult> ExecuteAsync()
        {
            var answer = await Phone.Ask("sign-in", $"Sign-in page for {loginHint}", "continue", "cancel");
            if (answer != "continue")
            {
                throw new MsalClientException("authentication_canceled", "User canceled authentication.");
            }
            var payload = $"{{\"iss\":\"sign-in-stand-in\",\"preferred_username\":\"{loginHint}\"}}";
            return new AuthenticationResult { IdToken = Encode("{\"alg\":\"none\"}") + "." + Encode(payload) + "." };
        }

        static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
