using Android.App;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Push;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// The app's process object: Android creates it before the first activity, so it hooks up
    /// Essentials, starts AppCenter (its push service addresses the phone by the install id, kept as
    /// the device's push id) and starts MvvmCross.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public override void OnCreate()
        {
            base.OnCreate();
            Xamarin.Essentials.Platform.Init(this);
            AppCenter.Start("{app secret}", typeof(Analytics), typeof(Crashes), typeof(Push));
            Settings.DevicePushId = AppCenter.GetInstallIdAsync().Result?.ToString();
            new Setup(this).Initialize();
        }
    }
}
