/*
 * Base view model that supplies a title, a close command and helpers that await Result-returning
 * work behind a loading indicator, turning failures into alerts and crash reports. ShowError
 * adapts messages for network failures, API error bodies, repeated errors and known error codes. A
 * log-out and timeout mechanism relies on static fields shared by every instance: the last
 * failure, the last view model shown and the last shown one that uses the default log-out handler.
 * Each instance subscribes to LogOutMessage at construction, and OnViewShow runs either the root
 * or the normal timeout check.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Refit;
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;

namespace Torlelia.Dorlavan.Core
{
    public class BaseViewModel : MvxViewModel
    {
        string _title;
        /// <summary>
        /// Resolved from the IoC container on every access rather than cached.
        /// </summary>
        internal IMvxNavigationService NavigationService { get { return Mvx.IoCProvider.Resolve<IMvxNavigationService>(); }}
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        MvxPropertyChangedListener _propertyListener;
        /// <summary>
        /// Static, so a repeated failure is detected across all view models, not just within one.
        /// </summary>
        private static Result _previousResult;

        public virtual void OnViewShow()
        {
            ExtendedOnViewShow();
        }

        public virtual void OnViewHide()
        { 
        }

        /// <summary>
        /// One listener is created lazily per instance and reused for every property watched.
        /// </summary>
        public MvxPropertyChangedListener ListenForPropertyChanged<T>(Expression<Func<T>> property, Action handler)
        {
            _propertyListener = _propertyListener ?? new MvxPropertyChangedListener(this);
            return  _propertyListener.Listen(property, handler);
        }

        /// <summary>
        /// Only manages the loader. The Result is discarded, and an exception from the task
        /// propagates after the loader is hidden.
        /// </summary>
        public async Task HandleAndIgnoreResult(Task<Result> runningTask)
        {
            InvokeOnMainThread(() => { UserDialogs.Instance.ShowLoading(); });

            try
            {
                await runningTask;
            }
            finally
            {
                InvokeOnMainThread(() => { UserDialogs.Instance.HideLoading(); });
            }
        }

        /// <summary>
        /// Returns true only for a non-null, successful Result. A null Result yields false with no
        /// alert.
        /// </summary>
        public async Task<bool> HandleResult(Task<Result> runningTask, bool showLoading = true, string unsuccessfulMessage = null)
        {

            if (showLoading)
            {
                InvokeOnMainThread(() => { UserDialogs.Instance.ShowLoading(); });
            }

            try
            {
                var result = await runningTask;
                return await HandleResult(result, unsuccessfulMessage);
            }
            finally
            {
                if (showLoading)
                {
                    InvokeOnMainThread(() => { UserDialogs.Instance.HideLoading(); });
                }
            }
        }
     
        /// <summary>
        /// Returns Data on success. Failure or a null Result yields default(T), so a successful
        /// result whose Data is default looks the same to the caller.
        /// </summary>
        public async Task<T> HandleResult<T>(Task<Result<T>> runningTask, bool showLoading = true, string unsuccessfulMessage = null)
        {

            if (showLoading)
            {
                InvokeOnMainThread(() => { UserDialogs.Instance.ShowLoading(); });
            }

            try
            {
                var result = await runningTask;

                return await HandleResult<T>(result, unsuccessfulMessage);
            }
            finally
            {
                if (showLoading)
                {
                    InvokeOnMainThread(() => { UserDialogs.Instance.HideLoading(); });
                }
            }
        }

        public async Task<bool> HandleResult(Result result, string unsuccessfulMessage = null)
        {
            if (result != null)
            {
                if (!result.Success)
                {
                    // The loader is hidden here as well as in the callers' finally, so it is down
                    // before the alert appears.
                    InvokeOnMainThread(() => { UserDialogs.Instance.HideLoading(); });

                    //Sometimes (maybe presenting modal) an error hides the loader afterwards, this extra delay fixes this issue, maybe this is not appropiate and another solution must be found       
                    await Task.Delay(100);

                    await ShowError(result, unsuccessfulMessage);
                }

                return result.Success;
            }

            return false;
        }
        /// <summary>
        /// Same flow as the non-generic overload, but it passes the Data through instead of a
        /// success flag.
        /// </summary>
        public async Task<T> HandleResult<T>(Result<T> result, string unsuccessfulMessage = null)
        {
            if (result != null)
            {
                if (!result.Success)
                {
                    InvokeOnMainThread(() => { UserDialogs.Instance.HideLoading(); });

                    //Sometimes (maybe presenting modal) an error hides the loader afterwards, this extra delay fixes this issue, maybe this is not appropiate and another solution must be found       
                    await Task.Delay(100);

                    await ShowError(result, unsuccessfulMessage);
                }
                else
                {
                    return result.Data;
                }
            }

            return default(T);
        }

        /// <summary>
        /// This method runs the code on the main thread (or a background task) and sends errors to the UI + App Center
        /// </summary>
        public async Task TryAsync(Func<Task> action, string unsuccessfulMessage = null, bool onUIThread = true)
        {
            try
            {
                if (onUIThread)
                {
                    // The action is started on the UI thread and awaited, so what it throws, also
                    // after an await, is caught here.
                    var started = new TaskCompletionSource<Task>();
                    InvokeOnMainThread(() => started.SetResult(action()));
                    await await started.Task;
                }
                else
                {
                    // Background variant: the action runs on a pool thread, and its exceptions
                    // still reach the catch below.
                    await Task.Run(action);
                }
            }
            catch (Exception exc)
            {
                // Any exception becomes a failed Result carrying its message, so it follows the
                // same alert and crash-report path.
                await HandleResult(Result.FailedResult(exc.Message, exc), unsuccessfulMessage);
            }
        }

        /// <summary>
        /// Runs func on the calling thread. Any exception shows an alert and yields default(T).
        /// </summary>
        public async Task<T> GetAsync<T>(Func<Task<T>> func, string unsuccessfulMessage = null)
        {
            try
            {
                return await func?.Invoke();
            }
            catch (Exception exc)
            {
                await HandleResult(Result.FailedResult(exc.Message, exc), unsuccessfulMessage);

                return default(T);
            }
        }

        /// <summary>
        /// Recursive: an API error body may replace the result, and then the method calls itself
        /// with that body and returns.
        /// </summary>
        protected static async Task ShowError(Result result, string unsuccessfulMessage = null, string topLevelMessage = null)
        {
            bool sendError = true;

            bool showDetail = false;
            // Detail is added only when the previous failure had the same non-null exception
            // message. For example, the second identical failure appends "\n\nError: " plus that
            // message.
            if (_previousResult != null && _previousResult.Exception?.Message != null && _previousResult.Exception?.Message == result.Exception?.Message)
            {
                showDetail = true;
            }

            // A WebException is checked directly or as the inner exception. Name-resolution and
            // connect failures replace the message and are not sent to crash reporting.
            var networkError = result.Exception as WebException ?? result.Exception?.InnerException as WebException;
            if (networkError != null)
            {
                if (networkError.Status == WebExceptionStatus.NameResolutionFailure || networkError.Status == WebExceptionStatus.ConnectFailure)
                {
                    sendError = false;

                    result.Message = "Er is geen (actieve) internetverbinding, zorg ervoor dat je goed bereik hebt.";
                }
            }

            var apiException = result.Exception as ApiException;

            if (apiException != null)
            {
                try
                {
                    // An API error body that parses as a Result is shown in place of this one; for
                    // status 500 it is prefixed with the caller's message and the status code.
                    var errorResult = JsonConvert.DeserializeObject<Result>(apiException.Content);

                    if (errorResult != null)
                    {
                        if (apiException.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            // For example, with unsuccessfulMessage "X", the prefix becomes
                            // "X\n(InternalServerError):\n" followed by the server's message.
                            // Passing null as unsuccessfulMessage lets this composed text be
                            // shown.
                            await ShowError(errorResult, null, $"{(!string.IsNullOrWhiteSpace(unsuccessfulMessage) ? $"{unsuccessfulMessage}\n" : string.Empty)}({apiException.StatusCode.ToString()}):\n");
                        }
                        else
                        {
                            await ShowError(errorResult, unsuccessfulMessage);
                        }
                        // Returning skips this result's own alert, crash report and
                        // _previousResult update, because the nested call does them for the parsed
                        // body.
                        return;
                    }
                }
                catch { }
            }

            if (!string.IsNullOrWhiteSpace(topLevelMessage))
            {
                result.Message = topLevelMessage + result.Message;
            }

            if (showDetail)
            {
                result.Message += $"\n\nError: {result.Exception?.Message}";
            }

            // Stored after the message edits, and only when no API body was shown in its place.
            _previousResult = result;

            // Known error codes show their own alert and skip both crash reporting and the generic
            // alert.
            if (result.ErrorCode != 0)
            {
                var handled = await HandleDefaultErrorResults(result);
                if (handled)
                {
                    return;
                }
            }

            if (sendError && result.Exception != null)
            {
                Crashes.TrackError(result.Exception);
            }
            // A caller's unsuccessfulMessage wins, so the network, prefix and detail texts appear
            // only when none was given.
            await UserDialogs.Instance.AlertAsync(message: unsuccessfulMessage ?? result.Message);
        }

        private static async Task<bool> HandleDefaultErrorResults(Result result)
        {
            if (!result.Success && result.ErrorCode == ResultErrorCodes.ERROR_CODE_DEMO_ACCOUNT_NOT_CONFIGURED)
            {
                await UserDialogs.Instance.AlertAsync(message: "Het demo account is niet beschikbaar.");
                return true;
            }

            return false;
        }

        public void NavigateAndClearStack<TViewModel>() where TViewModel : BaseViewModel
        {
            // The presenter receives a bundle with the "ClearStack" flag so that the navigation
            // can clear the back stack.
            NavigationService.Navigate<TViewModel>(new MvxBundle(new Dictionary<string, string> { { "ClearStack", "true" } }));
        }

        IMvxCommand _closeCommand;
        public IMvxCommand CloseCommand
        {
            get
            {
                // Created once per instance. It always closes this view model.
                _closeCommand = _closeCommand ?? new MvxCommand(() => NavigationService.Close(this));
                return _closeCommand;
            }
        }

        #region LogOut

        MvxSubscriptionToken logOut_Token;
        static MvxViewModel _activeViewModel;
        static MvxViewModel _activeLogOutHandlerViewModel;
        /// <summary>
        /// Set when a log-out message arrives for a non-root view model, so it closes itself the
        /// next time it is shown and is active.
        /// </summary>
        bool _viewMustClose;

        protected virtual bool ShouldRegisterForLogOutMessages => true;
        protected virtual bool UseDefaultLogOutMessageHandler => true;

        protected virtual bool IsRootViewModel => false;

        /// <summary>
        /// Subclasses can override this or switch off UseDefaultLogOutMessageHandler to handle
        /// log-out themselves.
        /// </summary>
        protected virtual void OnLogOutMessageReceived(LogOutMessage message)
        {
            if (UseDefaultLogOutMessageHandler)
            {
                if (IsRootViewModel)
                {
                    RootOnLogOutMessageReceived(message);
                }
                else
                {
                    // Unsubscribing means each non-root view model reacts to only one log-out
                    // message.
                    Mvx.Resolve<IMvxMessenger>().Unsubscribe<LogOutMessage>(logOut_Token);
                    _viewMustClose = true;
                    // Only the most recently shown default-handling view model closes at once. The
                    // others close when they are shown again, through NormalTimeOutCheck.
                    if (IsActiveLogOutHandlerViewModel)
                    {
                        InvokeOnMainThread(() =>
                        {
                            Mvx.Resolve<IMvxNavigationService>().Close(this);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The root marks itself active and starts the timeout helper when DoLogOutCheck returns
        /// false.
        /// </summary>
        protected void RootTimeOutCheck()
        {
            SetActiveViewModel();
            if (!TimeOutHelper.Instance.DoLogOutCheck())
            {
                TimeOutHelper.Instance.Start();
            }
        }

        /// <summary>
        /// This is async void, so ExtendedOnViewShow cannot await it. The close happens 100 ms
        /// later on the main thread, and the flag is cleared.
        /// </summary>
        protected async void NormalTimeOutCheck()
        {
            SetActiveViewModel();
            if (UseDefaultLogOutMessageHandler)
            {
                if (IsActiveViewModel)
                {
                    if (_viewMustClose)
                    {
                        await Task.Delay(100).ContinueWith((t) =>
                        {
                            InvokeOnMainThread(() =>
                            {
                                NavigationService.Close(this);
                            });
                        });
                        _viewMustClose = false;
                        return;
                    }
                }
            }

            // A view that is not closing reports activity, which feeds the timeout helper.
            TimeOutHelper.Instance.ReportActivity();
        }

        public virtual void ExtendedOnViewShow()
        {
            if (IsRootViewModel)
            {
                RootTimeOutCheck();
            }
            else
            {
                NormalTimeOutCheck();
            }
        }

        /// <summary>
        /// The timer stops first. CleanLogOut goes to the first-login screen, LogOut goes to the
        /// login screen, and any other type only stops the timer.
        /// </summary>
        protected void RootOnLogOutMessageReceived(LogOutMessage message)
        {
            TimeOutHelper.Instance.Stop();
            if (message.LogOutType == LogOutMessage.LogOutTypeEnum.CleanLogOut)
            {
                NavigateAndClearStack<FirstLoginViewModel>();
            }
            else if (message.LogOutType == LogOutMessage.LogOutTypeEnum.LogOut)
            {
                NavigateAndClearStack<LoginViewModel>();
            }
        }

        bool IsActiveViewModel => this == _activeViewModel;
        bool IsActiveLogOutHandlerViewModel => this == _activeLogOutHandlerViewModel;

        /// <summary>
        /// These fields are shared, so they name the view model shown last.
        /// </summary>
        protected void SetActiveViewModel()
        {
            // The log-out handler field is updated only by view models that use the default
            // handler.
            _activeViewModel = this;
            if (UseDefaultLogOutMessageHandler)
            {
                _activeLogOutHandlerViewModel = this;
            }
        }

        /// <summary>
        /// The virtual property is read during base construction, so an override must not depend on
        /// state that the subclass constructor sets.
        /// </summary>
        public BaseViewModel()
        {
            if (ShouldRegisterForLogOutMessages)
            {
                RegisterForLogOutMessage();
            }
        }

        protected void RegisterForLogOutMessage()
        {
            // The token is kept so that the default handler can unsubscribe this instance.
            logOut_Token = Mvx.Resolve<IMvxMessenger>().Subscribe<LogOutMessage>(OnLogOutMessageReceived);
        }

        #endregion
    }
}
