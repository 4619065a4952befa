/*
 * Provides the pull-to-refresh flow for view models. RefreshCommand sets IsRefreshing, raises
 * RefreshStarted and awaits the overridable RefreshCommandImplementation. Any exception becomes a
 * failed Result passed to HandleResult, and the finally block always clears the flag and raises
 * RefreshFinished.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Torlelia.Dorlavan.Core
{
    public class BaseRefreshableViewModel : BaseViewModel, IRefreshableViewModel
    {
        public MvxAsyncCommand RefreshCommand =>
            new MvxAsyncCommand(async () =>
            {
                // Failures from the refresh body are shown and reported here, so the spinner always
                // stops and no exception reaches the view.
                try
                {
                    // The flag is set before the start callback, so a RefreshStarted handler that
                    // reads IsRefreshing sees true.
                    IsRefreshing = true;
                    RefreshStarted?.Invoke();

                    await RefreshCommandImplementation();
                }
                catch (Exception exc)
                {
                    await HandleResult(Result.FailedResult(exc.Message, exc));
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

        /// <summary>
        /// The default completes at once, so a subclass that does not override it only toggles the
        /// flag and fires both callbacks.
        /// </summary>
        public virtual Task RefreshCommandImplementation()
        {
            return Task.Delay(0);
        }
        public Action RefreshFinished { get; set; }
        public Action RefreshStarted { get; set; }
    }
}
