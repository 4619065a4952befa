using MvvmCross;

namespace Torlelia.Dorlavan.Core
{
    /// <summary>
    /// Host screen after login; sets up the side menu and the default page.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        protected override bool UseDefaultLogOutMessageHandler => false;

        public MainViewModel()
        {
        }

        /// <summary>
        /// The menu is opened before the calendar so the calendar loads as the first page within
        /// it.
        /// </summary>
        public void LoadStartViews()
        {
            // Load the slide menu
            NavigationService.Navigate<MenuViewModel>();

            // Load the default view for the menu
            NavigationService.Navigate<CalendarViewModel>();

            // See if we can upload the pending media items in the background
            Mvx.IoCProvider.Resolve<IMediaService>().TriggerUploadTask();
        }

        /// <summary>
        /// async void: callers cannot await it, and exceptions are not observed by them.
        /// </summary>
        public async void UpdateDevicePushId()
        {
            await Mvx.IoCProvider.Resolve<IDeviceInfoService>().UpdateCurrentDeviceInfo((d) =>
            {
                d.DevicePushId = Helpers.Settings.DevicePushId;
            });
        }
    }
}
