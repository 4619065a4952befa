/*
 * Shared data-access contract. It exposes the REST client and handles initialization, HTTP client
 * reset, token clearing and availability checks. Two TryAsync overloads run an operation with an
 * optional failure message, and the generic one also takes a success callback.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public interface IDataService
    {
        IRestService RestServiceInstance { get; }

        void InitDataService();
        void ResetHttpClient();
        Result ClearAuthTokens();
        Task<Result> GetServiceIsAvailable();
        Task<Result<T>> TryAsync<T>(Func<Task<Result<T>>> func, string unsuccessfulMessage = null, Action<Result<T>> doSomethingOnSuccess = null);
        Task<Result> TryAsync(Func<Task<Result>> func, string unsuccessfulMessage = null);
    }
}
