/*
 * Activity for choosing an appointment type: it sets its layout, sets up the toolbar from that
 * layout with a back button, then runs the view model's RefreshCommand.
 */
using Android.App;
using Android.OS;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class SelectAppointmentTypeView : BaseActivity<SelectAppointmentTypeViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.fragment_selectappointment);
            InitToolbar();
            InitView();
        }

        public void InitView()
        {
            ViewModel.RefreshCommand.Execute();
        }
    }
}
