using Android.App;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Droid.Views
{
    /// <summary>
    /// The launcher: shows the screen the core's App chose as start and leaves no history.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", MainLauncher = true, NoHistory = true)]
    public class LauncherView : Activity
    {
        protected override async void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync();
        }
    }
}
