// Stand-in for Acr.UserDialogs: each dialog is put to the phone's user through StandIn.Phone and
// answered by the person or a test; the loader and toasts are shown on the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace Acr.UserDialogs
{
    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
    }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Value { get; set; }
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable Toast(string message);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        /// <summary>
        /// This returns null, not the disposable that Acr.UserDialogs uses to close the alert, and
        /// the answer is not awaited.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
            return null;
        }

        /// <summary>
        /// Each dialog here ignores cancelToken. In Acr.UserDialogs, cancelling it closes the
        /// dialog.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            => Phone.Ask("alert", Join(title, message), okText ?? "OK");

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => await Phone.Ask("confirm", Join(title, message), okText ?? "OK", cancelText ?? "Cancel") == (okText ?? "OK");

        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null)
        {
            var cancel = cancelText ?? "Cancel";
            var answer = await Phone.Ask("prompt", Join(title, message), cancel);
            return new PromptResult { Ok = answer != cancel, Value = answer };
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var options = config.Options.Concat(new[] { config.Cancel }).Where(o => o != null).ToList();
            Phone.Ask("actionsheet", config.Title, options.Select(o => o.Text).ToArray())
                .ContinueWith(t => options.FirstOrDefault(o => o.Text == t.Result)?.Action?.Invoke(), TaskContinuationOptions.OnlyOnRanToCompletion);
            return null;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
            => Phone.Ask("actionsheet", title, buttons.Concat(new[] { destructive, cancel }).ToArray());

        /// <summary>
        /// The title is dropped, and only the phone's loader flag changes.
        /// </summary>
        public void ShowLoading(string title = null) => Phone.SetLoading(true);

        public void HideLoading() => Phone.SetLoading(false);

        public IDisposable Toast(string message)
        {
            Phone.Show("toast: " + message);
            return null;
        }

        static string Join(string title, string message) => string.IsNullOrEmpty(title) ? message : title + "\n" + message;
    }
}
