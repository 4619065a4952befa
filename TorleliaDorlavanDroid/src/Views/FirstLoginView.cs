/*
 * Shows the first-login screen. Pressing the keyboard's Go key in the username field runs the view
 * model's NextCommand. Activity results are forwarded to MSAL so that an interactive sign-in
 * started from this activity can finish.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Widget;
using Microsoft.Identity.Client;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View", NoHistory = false)]
    public class FirstLoginView : BaseActivity<FirstLoginViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.FirstLoginView);

            var usernameField = FindViewById<EditText>(Resource.Id.txtUsername);
            usernameField.EditorAction += UsernameField_EditorAction;
        }

        private void UsernameField_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only the Go action triggers NextCommand; any other editor action is marked unhandled
            // so the system's default processing still applies.
            if (e.ActionId == ImeAction.Go)
            {
                ViewModel.NextCommand.Execute();
            }
            else
            {
                e.Handled = false;
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // MSAL's interactive sign-in reports back through this activity's result. Passing the
            // request code, result code and intent on lets the pending token request complete.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }
    }
}
