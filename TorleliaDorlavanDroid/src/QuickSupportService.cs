using System.Threading.Tasks;
using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Starts the remote-support app by its package name from the current top activity.
    /// </summary>
    public class QuickSupportService : IQuickSupportService
    {
        const string QuickSupportPackage = "nl.torlelia.quicksupport";

        public Task StartQuickSupport()
        {
            var intent = new Intent(Intent.ActionMain);
            intent.SetPackage(QuickSupportPackage);

            var platform = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();
            platform.Activity.StartActivity(intent);

            return Task.CompletedTask;
        }
    }
}
