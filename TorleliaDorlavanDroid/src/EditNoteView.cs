/*
 * Note editing screen that inflates its layout and toolbar and routes the back button to the view
 * model's cancel command.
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

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class EditNoteView : BaseActivity<EditNoteViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.EditNoteView);

            InitToolbar();
        }

        public override void OnBackPressed()
        {
            // Base is not called, so cancelling and closing are left to the command.
            ViewModel.CancelCommand.Execute();
        }
    }
}
