using Android.App;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// The app's process object: Android creates it before the first activity, so it hooks up
    /// Essentials and starts MvvmCross.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public override void OnCreate()
        {
            base.OnCreate();
            Xamarin.Essentials.Platform.Init(this);
            new Setup(this).Initialize();
        }
    }
}
