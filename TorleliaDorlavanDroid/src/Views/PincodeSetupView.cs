/*
 * Runs the pincode setup screen and keeps the soft keyboard up for its input field. The keyboard
 * is opened on create, on resume and when the pincode container is tapped, and it is closed on
 * pause.
 */
using Android.App;
using Android.Content.PM;
using Torlelia.Dorlavan.Core;
using System;
using Android.OS;
using Android.Widget;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PincodeSetupView : BaseActivity<PincodeSetupViewModel>
    {
        private EditText _txtField;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.PincodeSetupView);

            _txtField = FindViewById<EditText>(Resource.Id.txtField);
            ShowKeyboard();

            var pnl = FindViewById<LinearLayout>(Resource.Id.pnlPincodeContainer);
            if (pnl != null)
            {
                // Unsubscribing first keeps a single Pnl_Click handler on the panel, so one tap
                // reopens the keyboard once.
                pnl.Click -= Pnl_Click;
                pnl.Click += Pnl_Click;
            }
        }

        private void Pnl_Click(object sender, EventArgs e)
        {
            ShowKeyboard();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ShowKeyboard();
        }

        /// <summary>
        /// The null check covers layouts without txtField; the one-argument overload does the
        /// actual showing.
        /// </summary>
        private void ShowKeyboard()
        {
            if (_txtField != null)
            {
                ShowKeyboard(_txtField);
            }
        }

        protected override void OnPause()
        {
            // Closing the keyboard when the activity leaves the foreground keeps it from lingering
            // over the next screen; OnResume opens it again.
            base.OnPause();
            if (_txtField != null)
            {
                HideKeyboard(_txtField);
            }
        }
    }
}
