/*
 * Backs a settings screen that can be opened from the login screen. It shows the app version and,
 * each time the view appears, checks the store for a newer build and reports the outcome through
 * ShowUpdateAppPanel. It also offers commands to open the store and to unlink the account, which
 * confirms with the user, deletes device info and local media, publishes a clean logout message
 * and resets navigation to the first-login screen.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using Plugin.LatestVersion;

namespace Torlelia.Dorlavan.Core
{
    public class LoginSettingsViewModel : BaseViewModel
    {
        protected override bool UseDefaultLogOutMessageHandler => false;

        public string VersionLabelText
        {
            get
            {
                // The service is resolved again and the version is read again every time the label
                // is read.
                string versionString = Mvx.Resolve<IAppInfoService>().GetAppVersion().GetDataOnSuccess();
                return $"Version: {versionString}";
            }
        }

        public LoginSettingsViewModel()
        {
            Title = "Instellingen";
        }

        public override void OnViewShow()
        {
            base.OnViewShow();
            // The returned task is not awaited, so OnViewShow returns before the store lookup
            // finishes and the callback fires later.
            CheckIfIsLatestVersion();
        }

        public Action<bool> ShowUpdateAppPanel { get; set; }

        private async Task CheckIfIsLatestVersion()
        {
            try
            {
                bool isLatestVersion = await CrossLatestVersion.Current.IsUsingLatestVersion();
                ShowUpdateAppPanel?.Invoke(!isLatestVersion);
            }
            catch (Exception)
            {
                // Any exception from the lookup counts as up to date, so the panel is hidden
                // rather than an error being shown.
                ShowUpdateAppPanel?.Invoke(false);
            }
        }

        public IMvxCommand UpdateAppCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    Analytics.TrackEvent("Event_Login_UpdateApp");
                    await CrossLatestVersion.Current.OpenAppInStore();
                });
            }
        }

        public IMvxCommand LogOffCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    bool confirmed = await UserDialogs.Instance.ConfirmAsync("Wilt u het huidige account loskoppelen van dit toestel?", null, "Ja", "Nee");
                    // Only on confirmation: device-info deletion is awaited and its result is
                    // ignored. Media deletion is handed to TaskMonitor without awaiting, so the
                    // logout message and the navigation follow while it still runs.
                    if (confirmed)
                    {
                        // Full logout
                        Analytics.TrackEvent("Event_Login_FullLogOut");

                        // Get old device info and delete it
                        await this.HandleAndIgnoreResult(Mvx.IoCProvider.Resolve<IDeviceInfoService>().DeleteCurrentDeviceInfo());

                        // Delete all the media items in the list
                        Sharpnado.Tasks.TaskMonitor.Create(Mvx.IoCProvider.Resolve<IMediaService>().DeleteAllMediaItems());

                        // Publish the logout message
                        Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.CleanLogOut));

                        // Navigate back to login
                        NavigateAndClearStack<FirstLoginViewModel>();
                    }
                });
            }
        }
    }
}
