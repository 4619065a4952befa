/*
 * Gives view models that take a navigation argument the same refresh sequence as
 * BaseRefreshableViewModel: set IsRefreshing, raise RefreshStarted, await
 * RefreshCommandImplementation, then clear the flag and raise RefreshFinished in a finally block.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Torlelia.Dorlavan.Core
{
    public class BaseRefreshableViewModelWithArgument<Targument> : BaseViewModel<Targument>, IRefreshableViewModel
    {
        public MvxAsyncCommand RefreshCommand =>
            new MvxAsyncCommand(async () =>
            {
                // There is no catch here, so an exception from the implementation leaves the
                // command, but only after the flag has been cleared and RefreshFinished has run.
                try
                {
                    IsRefreshing = true;
                    RefreshStarted?.Invoke();

                    await RefreshCommandImplementation();
                }
                finally
                {
                    IsRefreshing = false;
                    RefreshFinished?.Invoke();
                }
            });

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        bool _showEmptyLabel;
        public bool ShowEmptyLabel
        {
            get => _showEmptyLabel;
            set => SetProperty(ref _showEmptyLabel, value);
        }

        public virtual Task RefreshCommandImplementation()
        {
            return Task.Delay(0);
        }

        public Action RefreshFinished { get; set; }
        public Action RefreshStarted { get; set; }
    }
}
