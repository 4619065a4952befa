/*
 * Shows the login settings screen and lets its view model toggle an update-app panel through a
 * callback it assigns.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class LoginSettingsView : BaseActivity<LoginSettingsViewModel>
    {
        private LinearLayout _pnlUpdateApp;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.LoginSettingsView);

            _pnlUpdateApp = FindViewById<LinearLayout>(Resource.Id.pnlUpdateApp);
            // The view model calls this with true to show the panel, or false to collapse it with
            // Gone so it takes no layout space. If the layout has no such panel, the callback does
            // nothing.
            ViewModel.ShowUpdateAppPanel = (show) =>
            {
                if (_pnlUpdateApp == null) return;
                _pnlUpdateApp.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            };
            InitToolbar(true);
        }
    }
}
