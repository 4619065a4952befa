/*
 * Hosts the main screen with its navigation drawer, exposed through INavigationActivity. On
 * creation it updates the device push id and loads the start views. Orientation and screen-size
 * changes are handled in place, so rotation does not recreate the activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.View", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainView : BaseActivity<MainViewModel>, INavigationActivity
    {
        public AndroidX.DrawerLayout.Widget.DrawerLayout DrawerLayout { get; set; }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.MainView);

            this.DrawerLayout = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawerLayout);

            ViewModel.UpdateDevicePushId();

            ViewModel.LoadStartViews();
        }

        public override void OnBackPressed()
        {
            // Back first closes an open start-side drawer. With exactly one support-fragment
            // back-stack entry it finishes the activity instead of leaving an empty host. It pops
            // the framework FragmentManager when that holds more than one entry, and otherwise
            // falls back to the default handling.
            if(this.DrawerLayout != null && this.DrawerLayout.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start))
                this.DrawerLayout.CloseDrawers();
            else if (this.SupportFragmentManager.BackStackEntryCount == 1)
                this.Finish();
            else if (this.FragmentManager.BackStackEntryCount > 1)
                this.FragmentManager.PopBackStack();
            else
                base.OnBackPressed();
        }
    }
}
