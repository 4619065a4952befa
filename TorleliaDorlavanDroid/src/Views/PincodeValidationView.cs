/*
 * Runs the pincode validation screen, which behaves like pincode setup for the keyboard: it is
 * shown on create, on resume and on taps of the pincode container, and hidden on pause.
 */
using Android.App;
using Android.Content.PM;
using Torlelia.Dorlavan.Core;
using System;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PincodeValidationView : BaseActivity<PincodeValidationViewModel>
    {
        private EditText _txtField;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.PincodeValidationView);

            _txtField = FindViewById<EditText>(Resource.Id.txtField);
            ShowKeyboard();

            var pnl = FindViewById<LinearLayout>(Resource.Id.pnlPincodeContainer);
            if (pnl != null)
            {
                // Removing before adding avoids stacking duplicate click handlers on the container
                // panel.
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
        /// Does nothing when the layout lacks txtField; otherwise it delegates to the overload that
        /// takes the field.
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
            // Hides the keyboard as the activity pauses so it is not left open behind another
            // screen; resuming shows it again.
            base.OnPause();
            if (_txtField != null)
            {
                HideKeyboard(_txtField);
            }
        }
    }
}
