/*
 * Activity for a patient's details: it sets its layout before InitToolbar, since InitToolbar finds
 * the toolbar in that layout, then runs the view model's RefreshCommand.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PatientDetailView : BaseActivity<PatientDetailViewModel> 
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.fragment_patientdetail);
            InitToolbar();
            InitView();
        }

        public void InitView()
        {
            ViewModel.RefreshCommand.Execute();
        }
    }
}
