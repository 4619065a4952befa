using Torlelia.Dorlavan.Core;

using Android.App;
using Android.OS;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Scans pages into one PDF document for a patient; back discards the pages taken so far.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.View")]
    public class AddScannedMediaView : BaseActivity<AddScannedMediaViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AddScannedMediaView);

            InitToolbar();
        }

        public override void OnBackPressed()
        {
            ViewModel.DeleteAndCloseCommand.Execute();
        }
    }
}
