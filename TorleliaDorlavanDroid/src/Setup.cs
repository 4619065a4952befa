/*
 * Builds the MvvmCross container by hand in a fixed order. A later registration for an interface
 * replaces an earlier one, so the Droid services scanned last take precedence over those App
 * registered. The database path is set last, on the service the container then hands out.
 */
using System.IO;
using System.Linq;
using Android.App;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Starts MvvmCross with the core's App: the plugins and platform services first, then the
    /// core's registrations, then the Droid services (which replace the core's sign-in service).
    /// </summary>
    public class Setup
    {
        private readonly Application _application;

        public Setup(Application application)
        {
            _application = application;
        }

        public void Initialize()
        {
            // A new container, so everything below, including App's registrations, lives in this
            // one.
            Mvx.IoCProvider = new MvxIoCProvider();
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.IoCProvider.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            // The presenter looks up views in this assembly.
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(new Presenter(new[] { GetType().Assembly }));
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            Mvx.IoCProvider.RegisterSingleton<IFingerprint>(CrossFingerprint.Current);
            // AppInfoService later reads this value, which comes from the package's versionName.
            Xamarin.Essentials.VersionTracking.CurrentVersion = _application.PackageManager.GetPackageInfo(_application.PackageName, 0).VersionName;
            ScaleHelper.Instance.Init(_application.Resources);

            new App().Initialize();

            // Each concrete class in this assembly whose name ends in "Service" is registered
            // under every interface it implements, and is created on first resolve.
            GetType().Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract)
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();
            // Resolving creates the database service; database names then map into the app's
            // private files folder, as "a.db" to FilesDir/a.db.
            Mvx.IoCProvider.Resolve<IDatabaseService>().GetDbPath = name => Path.Combine(_application.FilesDir.AbsolutePath, name);
        }
    }
}
