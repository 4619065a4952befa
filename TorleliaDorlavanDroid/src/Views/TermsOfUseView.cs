/*
 * Shows the terms of use in a WebView. Each time the activity resumes, it attaches a client,
 * enables JavaScript and plugins, and loads the view model's Url through the Google Docs viewer
 * with its toolbar hidden. When a page finishes loading, the client sets UrlLoaded on the view
 * model.
 */
using Android.App;
using Android.Content.PM;
using Android.Webkit;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class TermsOfUseView : BaseActivity<TermsOfUseViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.TermsOfUseView);
        }

        protected override void OnResume()
        {
            base.OnResume();
            var webview = FindViewById<WebView>(Resource.Id.wvTos);
            if (webview != null)
            {
                // Setup happens in OnResume, so the document is reloaded every time the activity
                // returns to the foreground.
                webview.SetWebViewClient(new TermsOfUseWebViewClient(ViewModel));
                webview.Settings.JavaScriptEnabled = true;
                webview.Settings.SetPluginState(WebSettings.PluginState.On);
                // The address is escaped as one query value so that its own ? and & stay part of
                // the url parameter; for example, a=b&c becomes a%3Db%26c.
                webview.LoadUrl("https://docs.google.com/gview?toolbar=hide&embedded=true&url=" + System.Uri.EscapeDataString($"{ViewModel.Url}"));
            }
        }

        public class TermsOfUseWebViewClient : WebViewClient
        {
            private TermsOfUseViewModel _viewModel;

            public TermsOfUseWebViewClient(TermsOfUseViewModel vm)
            {
                this._viewModel = vm;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // The base WebViewClient returns false, so links keep loading inside the WebView.
                return base.ShouldOverrideUrlLoading(view, request);
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // Fires after each finished page load, including later navigations, so UrlLoaded
                // is set again each time.
                _viewModel.UrlLoaded = true;
            }
        }
    }
}
