/*
 * Shows the classic login screen for ClassicLoginViewModel; NoHistory drops the activity from the
 * back stack once the user leaves, so Back cannot return to it.
 */
using Android.App;
using Android.Content.PM;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View", NoHistory = true)]
    public class ClassicLoginView : BaseActivity<ClassicLoginViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.ClassicLoginView);
        }
    }
}
