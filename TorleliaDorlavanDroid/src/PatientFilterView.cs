/*
 * Patient filter screen that only inflates its layout and sets up the toolbar, so any further
 * behaviour comes from the base activity and the layout.
 */
using Torlelia.Dorlavan.Core;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Webkit;
using Android.Graphics;
using MvvmCross.Platforms.Android.Views;
using Acr.UserDialogs;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PatientFilterView : BaseActivity<PatientFilterViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PatientFilterView);

            InitToolbar();
        }
    }
}
