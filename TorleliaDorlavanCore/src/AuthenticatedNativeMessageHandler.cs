/*
 * An HTTP handler on ModernHttpClient's native handler. For every request it replaces the value of
 * any Bearer authorization with Settings.AccessToken and appends a user agent carrying the app
 * version, then forwards the request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ModernHttpClient;
using Torlelia.Dorlavan.Core.Helpers;
using Xamarin.Essentials;

namespace Torlelia.Dorlavan.Core
{
    public class AuthenticatedNativeMessageHandler : NativeMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authorization = request.Headers.Authorization;
            if (authorization != null && authorization.Scheme.StartsWith("Bearer", StringComparison.CurrentCultureIgnoreCase))
            {
                // The token is read at send time, so requests built earlier carry the current
                // token. The scheme text is kept as given.
                request.Headers.Authorization = new AuthenticationHeaderValue(authorization.Scheme, Settings.AccessToken);
            }

            request.Headers.UserAgent.Add(new ProductInfoHeaderValue("DorlavanPro", VersionTracking.CurrentVersion));
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
