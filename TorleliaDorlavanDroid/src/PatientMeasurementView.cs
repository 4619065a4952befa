/*
 * Measurement screen for a patient that asks the view model to load its data after the layout and
 * toolbar are set up.
 */
using Android.App;
using Android.OS;

using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PatientMeasurementView : BaseActivity<PatientMeasurementViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PatientMeasurementView);

            InitToolbar();
            InitView();
        }

        public void InitView()
        {
            // Runs on each creation of the activity.
            ViewModel.RefreshCommand.Execute();
        }
    }
}
