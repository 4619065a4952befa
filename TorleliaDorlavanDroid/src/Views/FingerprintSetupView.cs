/*
 * Shows the fingerprint setup screen as an activity bound to FingerprintSetupViewModel; it only
 * inflates its layout after base creation.
 */
using Android.App;
using Android.Content.PM;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class FingerprintSetupView : BaseActivity<FingerprintSetupViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.FingerprintSetupView);
        }
    }
}
