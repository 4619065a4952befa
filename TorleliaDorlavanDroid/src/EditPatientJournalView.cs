/*
 * Journal entry editor whose back button asks the view model to confirm saving or cancelling.
 */
using Torlelia.Dorlavan.Core;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// AdjustResize shrinks the window when the soft keyboard opens, so text fields are not hidden
    /// under it.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.View", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class EditPatientJournalView : BaseActivity<EditPatientJournalViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.EditPatientJournalView);

            InitToolbar();
        }

        public override void OnBackPressed()
        {
            ViewModel.ConfirmSaveOrCancel();
        }
    }
}
