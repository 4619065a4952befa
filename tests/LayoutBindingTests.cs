using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using StandIn;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Droid;
using Torlelia.Dorlavan.Droid.Views;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    public class LayoutBindingTests
    {
        [Fact]
        public async Task ClassicLoginLayoutBindsFieldAndCommandBothWays()
        {
            using var device = new Device(Directory.CreateTempSubdirectory().FullName);
            Res.Load(typeof(Resource).Assembly);
            Mvx.IoCProvider = new MvxIoCProvider();
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(new MvxAndroidViewPresenter(new[] { typeof(Resource).Assembly }));

            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<ClassicLoginViewModel, ClassicLoginViewModelContext>(new ClassicLoginViewModelContext { Username = "anna" });
            device.WaitIdle();
            var view = Assert.IsType<ClassicLoginView>(device.TopActivity);
            Assert.Contains("lblUsername TextView \"anna\"", device.Screen());

            device.Type("txtPassword", "geheim");
            Assert.Equal("geheim", view.ViewModel.Password);
            device.Run(() => view.ViewModel.Password = "anders");
            Assert.Equal("anders", device.Find<Android.Widget.EditText>("txtPassword").Text);

            device.Run(() => view.ViewModel.Password = string.Empty);
            device.Tap("btnLogin");
            Assert.Contains("? alert: Voer een wachtwoord in en klik op Inloggen", device.Screen());
        }
    }
}
