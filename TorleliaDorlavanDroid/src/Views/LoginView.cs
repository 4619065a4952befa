/*
 * Runs the login screen, which switches between pincode and fingerprint modes. A property listener
 * on ShowPincodeInput keeps the prompt text and the soft keyboard in step with the view model. The
 * keyboard is also reopened on resume and when the pincode panel is tapped, and it is hidden on
 * pause. The view model gets a callback for the update indicator before InitLogin starts the login
 * flow.
 */
using System;
using System.Linq.Expressions;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class LoginView : BaseActivity<LoginViewModel>
    {
        private EditText _txtField;
        private MvxPropertyChangedListener _showPincodeInputListener;
        private ImageView _appUpdateIndicator;
        private TextView _txtDescription;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.LoginView);

            _txtField = FindViewById<EditText>(Resource.Id.txtField);
            _appUpdateIndicator = FindViewById<ImageView>(Resource.Id.imgAppUpdateNotification);
            _txtDescription = FindViewById<TextView>(Resource.Id.txtDescription);

            var pnl = FindViewById<LinearLayout>(Resource.Id.pnlPincodeContainer);
            if (pnl != null)
            {
                // Removing before adding leaves at most one Pnl_Click subscription; removing a
                // handler that is not attached does nothing.
                pnl.Click -= Pnl_Click;
                pnl.Click += Pnl_Click;
            }

            // setup change tracking
            _showPincodeInputListener = ViewModel.ListenForPropertyChanged(() => ViewModel.ShowPincodeInput, UsePincodeChanged);
            // Called once directly so the text and keyboard match the starting ShowPincodeInput
            // value, because the listener only reacts to later changes.
            UsePincodeChanged();
            // Invisible, unlike Gone, hides the indicator but keeps its space, so the surrounding
            // layout does not shift.
            ViewModel.ShowUpdateAppIndicator = (show) =>
            {
                if (_appUpdateIndicator == null) return;
                _appUpdateIndicator.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
            };
            // Runs last, after the listener and callback are wired, so changes InitLogin makes to
            // ShowPincodeInput or the indicator reach the screen.
            ViewModel.InitLogin();
        }

        /// <summary>
        /// True gives the pincode prompt and opens the keyboard on the input field; false gives the
        /// fingerprint prompt and closes it.
        /// </summary>
        private void UsePincodeChanged()
        {
            if (ViewModel.ShowPincodeInput)
            {
                _txtDescription.Text = "Geef uw pincode op om in te loggen";
                ShowKeyboard();
            }
            else
            {
                _txtDescription.Text = "Gebruik uw vinger om in te loggen";
                HideKeyboard();
            }
        }

        private void Pnl_Click(object sender, EventArgs e)
        {
            ShowKeyboard();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnPause hides the keyboard, so the current mode is re-applied here to bring it back
            // in pincode mode.
            UsePincodeChanged();
        }

        private void ShowKeyboard()
        {
            if (_txtField != null)
            {
                ShowKeyboard(_txtField);
            }
        }

        private void HideKeyboard()
        {
            if (_txtField != null)
            {
                HideKeyboard(_txtField);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_txtField != null)
            {
                HideKeyboard(_txtField);
            }
        }
    }
}
