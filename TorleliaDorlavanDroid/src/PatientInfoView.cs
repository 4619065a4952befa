using Android.App;
using Android.OS;

using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PatientInfoView : BaseActivity<PatientInfoViewModel>
    {
        /// <summary>
        /// The rows are built by the view model in Prepare; the list and its taps are bound in
        /// the layout.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PatientInfoView);

            InitToolbar();
        }
    }
}
