/*
 * Builds the REST client and the sign-in app for the selected server, and runs each REST call
 * through a retry policy that refreshes the access token or logs the user out. ResetHttpClient
 * creates the HTTP client, the Refit proxy and the MSAL client, and registers them in the IoC
 * container. InitDataService must run before TryAsync, because it creates the retry policy. When a
 * call fails with 401 or a network error, the policy starts one shared refresh task that posts the
 * refresh token and stores the new tokens in Settings. A 403, or a refresh that fails other than
 * by connection error, publishes a clean log-out message, which this class also handles by
 * clearing the stored tokens.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using Refit;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;
using Torlelia.Dorlavan.Core.Helpers.AzureAdB2c;

namespace Torlelia.Dorlavan.Core
{
    public class DataService : IDataService
    {
        /// <summary>
        /// Built in InitDataService, and TryAsync runs every call through it, so it stays null
        /// until that method has run.
        /// </summary>
        AsyncRetryPolicy autoLoginPolicy;

        /// <summary>
        /// Keeps the messenger subscription alive, since MvvmCross holds a subscription only while
        /// its token is referenced. It also lets InitDataService tell whether it has already
        /// subscribed.
        /// </summary>
        MvxSubscriptionToken handleLogOutMessageToken;


        private void handleLogOutMessage(LogOutMessage msg)
        {
            // A clean log-out also drops the refresh token, the user flags and the pincode, so no
            // refresh can restore the session.
            if (msg.LogOutType == LogOutMessage.LogOutTypeEnum.CleanLogOut)
            {
                ClearAuthTokens();
                Settings.UserPincode = string.Empty;
            }
            else if (msg.LogOutType == LogOutMessage.LogOutTypeEnum.LogOut)
            {
                // A plain log-out removes only the access token. The refresh token and UserStored
                // stay, so the next 401 can refresh the session.
                Settings.AccessToken = string.Empty;
            }
        }

        public IRestService RestServiceInstance { get; set; }

        HttpClient _client;

        public void InitDataService()
        {
            try
            {
                // The client is built first, so RestServiceInstance exists before any call.
                ResetHttpClient();

                // Retries up to 3 times after the first attempt, and only for 401/403 API errors
                // or HttpRequestException. Any other exception, or a failure on the fourth
                // attempt, leaves the policy and TryAsync turns it into a failed Result. Example:
                // 401, refresh, 401, refresh, success yields the result of the third attempt.
                autoLoginPolicy = Policy
                .Handle<Exception>(e => (e is ApiException apiException) &&
                                        (apiException.StatusCode == HttpStatusCode.Unauthorized || apiException.StatusCode == HttpStatusCode.Forbidden) ||
                                        e is HttpRequestException)
                .RetryAsync(3, async (exception, retryCount) =>
                {
                    // A 403 logs out and retries without refreshing. A 401 or a network error
                    // awaits the shared refresh, reading Settings.RefreshToken at that moment,
                    // then retries whatever the refresh returned.
                    if ((exception is ApiException apiException) && apiException.StatusCode == HttpStatusCode.Forbidden)
                        // client has no permission at all
                        Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.CleanLogOut));
                    else
                        await TryRefreshToken(Settings.RefreshToken);
                });

                // Prevents a second subscription when InitDataService runs again.
                if (handleLogOutMessageToken == null)
                    handleLogOutMessageToken =
                    Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<LogOutMessage>(handleLogOutMessage);
            }
            catch (Exception ex)
            {
                // Setup errors are not thrown; their message is shown in an alert after a
                // one-second delay.
                Task.Delay(1000).ContinueWith(
                    t => Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message)
                );
            }
        }

        public void ResetHttpClient()
        {
            // Every reset reads Settings.ServerEndpoint again, so an endpoint change takes effect
            // at the next reset.
            _client = new HttpClient(new AuthenticatedNativeMessageHandler());
            _client.BaseAddress = new Uri(Settings.ServerEndpoint);

            // Dates are serialised to the second, with no fraction and no offset.
            var refitSettings = new RefitSettings()
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer(new JsonSerializerSettings()
                {
                    DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss"
                })
            };

            var restService = RestService.For<IRestService>(_client, refitSettings);
            // Replaces the earlier proxy in the container, so code that resolves IRestService
            // later gets the new client.
            Mvx.IoCProvider.RegisterSingleton<IRestService>(restService);

            RestServiceInstance = restService;

            ResetB2CAuthUrls();
        }

        void ResetB2CAuthUrls()
        {
            // Any endpoint other than Production uses the test client ID and the test authority.
            var isProduction = Settings.EndpointType == Settings.EndpointTypeEnum.Production;

            var clientId = Constants.ProductionClientId;
            if (!isProduction)
                clientId = Constants.TestClientId;

            var publicClientApplication = PublicClientApplicationBuilder.Create(clientId)
                   .WithB2CAuthority(Constants.GetAuthoritySignin(isProduction))
                   .WithRedirectUri($"msal{clientId}://auth")
                   .Build();

            Mvx.IoCProvider.RegisterSingleton<IPublicClientApplication>(publicClientApplication);
        }

        /// <summary>
        /// Guards _refreshingTokenTask, which every caller that starts a refresh or waits for one
        /// shares.
        /// </summary>
        object _refreshingTokenTaskLock = new object();
        Task _refreshingTokenTask;

        Task TryRefreshToken(string refreshToken)
        {
            lock (_refreshingTokenTaskLock)
            {
                // A new refresh starts only when none is running. Several 401s at once therefore
                // share one request and one token update.
                if (_refreshingTokenTask == null ||
                    _refreshingTokenTask.IsFaulted ||
                    _refreshingTokenTask.IsCanceled ||
                    _refreshingTokenTask.IsCompleted)
                {
                    _refreshingTokenTask = Task.Run(async () =>
                    {
                        return await TryRefreshTokenHandler(refreshToken);
                    });
                }
            }

            return _refreshingTokenTask;
        }

        Task GetCurrentRefreshTokenTask()
        {
            Task result;

            lock (_refreshingTokenTaskLock)
            {
                // If no refresh was ever started, callers get a completed task and go on at once.
                result = _refreshingTokenTask ?? Task.CompletedTask;
            }

            return result;
        }

        async Task<Result> TryRefreshTokenHandler(string refreshToken)
        {
            // Rebuilds the client so the refresh request goes to the current endpoint.
            ResetHttpClient();

            // Without a stored user there is nothing to refresh, so the user is logged out
            // cleanly.
            if (Settings.UserStored)
            {
                try
                {
                    // Form fields for the refresh_token grant; a null token is sent as an empty
                    // string.
                    var dictionary = new System.Collections.Generic.Dictionary<string, object>
                    {
                        ["refresh_token"] = refreshToken ?? string.Empty,
                        ["grant_type"] = "refresh_token"
                    };

                    var result = await RestServiceInstance.RefreshToken(dictionary);

                    var authData = result.GetDataOnSuccess();

                    if (authData != null)
                    {
                        Settings.AccessToken = authData.access_token;
                        Settings.RefreshToken = authData.refresh_token;
                        // The server's device_activated flag is stored inverted.
                        Settings.DeviceNeedsActivation = !authData.device_activated;

                        Settings.UserStored = true;
                    }
                    else
                    {
                        // Without auth data in the result, the tokens are cleared and a clean
                        // log-out is published.
                        ClearAuthTokens();
                        // only natural alternative left
                        Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.CleanLogOut));
                    }

                    return result;
                }
                catch (Exception e)
                {
                    // Connection errors, including HttpClient timeouts that surface as
                    // TaskCanceledException, keep the tokens so a later call can refresh again.
                    if (e is HttpRequestException || e is WebException || e is TaskCanceledException)
                    {
                        return Result.FailedResult("Connectiefout opgetreden (1)", e);
                    }
                    else
                    {
                        // Any other error is reported, then the tokens are cleared and the user is
                        // logged out.
                        Crashes.TrackError(new Exception("Clear tokens because of exception", e));

                        ClearAuthTokens();
                        // only natural alternative left
                        Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.CleanLogOut));

                        return Result.FailedResult("Connectiefout opgetreden (1)", e);
                    }
                }
            }
            else
            {
                Mvx.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.CleanLogOut));
                return Result.FailedResult("Connectiefout opgetreden (2)");
            }
        }

        public Result ClearAuthTokens()
        {
            try
            {
                // Clearing UserStored makes the next refresh attempt log out instead of calling
                // the server.
                Settings.UserStored = false;
                Settings.IsAbakusUser = false;
                Settings.AccessToken = string.Empty;
                Settings.RefreshToken = string.Empty;
                return Result.SuccessResult();
            }
            catch (Exception ex)
            {
                // A failing Settings write comes back as a failed Result instead of being thrown.
                return Result.FailedResult(ex.Message, ex);
            }
        }

        public async Task<Result<T>> TryAsync<T>(Func<Task<Result<T>>> func, string unsuccessfulMessage = null, Action<Result<T>> doSomethingOnSuccess = null)
        {
            try
            {
                // Waits for any running refresh, so the call goes out with the new access token.
                await GetCurrentRefreshTokenTask();

                var result = await autoLoginPolicy.ExecuteAsync(func);
                // The caller's message replaces the server's message only on failure, and the
                // success callback runs only on success.
                if (!result.Success && unsuccessfulMessage != null)
                {
                    result.Message = unsuccessfulMessage;
                }
                if (result.Success && doSomethingOnSuccess != null)
                    doSomethingOnSuccess.Invoke(result);
                return result;
            }
            catch (Exception ex)
            {
                // Ends here for exceptions the policy does not retry, or that remain after 3
                // retries, returning the exception's own message.
                return Result<T>.FailedResult(ex.Message, ex);
            }
        }

        public async Task<Result> TryAsync(Func<Task<Result>> func, string unsuccessfulMessage = null)
        {
            try
            {
                // Same wait, retry and message flow as the generic overload, without a success
                // callback.
                await GetCurrentRefreshTokenTask();

                var result = await autoLoginPolicy.ExecuteAsync(func);
                if (!result.Success && unsuccessfulMessage != null)
                {
                    result.Message = unsuccessfulMessage;
                }
                return result;
            }
            catch (Exception ex)
            {
                return Result.FailedResult(ex.Message, ex);
            }
        }

        public Task<Result> GetServiceIsAvailable()
        {
            // Takes the same wait-and-retry path, so a 401 on the ping also triggers a token
            // refresh.
            return TryAsync(() => RestServiceInstance.TestPing());
        }
    }
}
