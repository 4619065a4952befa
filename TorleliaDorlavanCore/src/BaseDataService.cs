/*
 * Base for data services: each instance resolves the shared IDataService when it is constructed
 * and exposes that service's REST client and its TryAsync wrappers, which subclasses run their
 * REST calls through.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;

namespace Torlelia.Dorlavan.Core
{
    public class BaseDataService
    {
        public BaseDataService()
        {
            // The container must already hold an IDataService before any subclass is constructed.
            _dataService = Mvx.Resolve<IDataService>();
        }

        private IDataService _dataService { get; set; }

        protected IRestService RestService => _dataService.RestServiceInstance;

        public Task<Result<T>> TryAsync<T>(Func<Task<Result<T>>> func, string unsuccessfulMessage = null,
            Action<Result<T>> doSomethingOnSuccess = null)
        {
            return _dataService.TryAsync<T>(func, unsuccessfulMessage, doSomethingOnSuccess);
        }

        public Task<Result> TryAsync(Func<Task<Result>> func, string unsuccessfulMessage = null)
        {
            return _dataService.TryAsync(func, unsuccessfulMessage);
        }
    }
}
