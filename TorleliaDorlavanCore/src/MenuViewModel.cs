/*
 * Builds the side-menu items and maps a tapped item to its screen. Items are created in Prepare,
 * so the list is null until the view model has been prepared. Logging off first counts the media
 * still waiting to upload and asks for confirmation when any remain. It then publishes a
 * LogOutMessage rather than navigating itself.
 */
using System.Collections.Generic;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

namespace Torlelia.Dorlavan.Core
{
    public class MenuViewModel : BaseViewModel
    {
        protected override bool UseDefaultLogOutMessageHandler => false;

        public MenuViewModel()
        {
        }

        public override void Prepare()
        {
            base.Prepare();

            Items = new List<MenuItem>()
            {
                new MenuItem(MenuItem.MENU_CALENDAR, "Agenda", "icon_calendar"),
                new MenuItem(MenuItem.MENU_TASKS, "Taken en Signaleringen", "icon_tasks"),
                new MenuItem(MenuItem.MENU_PATIENTLIST, "Patiënten", "icon_group"),
                new MenuItem(MenuItem.MENU_MEDIA, "Media", "icon_play"),
                new MenuItem(MenuItem.MENU_INFO, "Info", "icon_info"),
                new MenuItem(MenuItem.MENU_SETTINGS, "Instellingen", "icon_settings"),
                new MenuItem(MenuItem.MENU_LOGOFF, "Uitloggen", "icon_exit")
            };
        }

        List<MenuItem> _items;
        public List<MenuItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public IMvxAsyncCommand<MenuItem> MenuItemClickCommand => new MvxAsyncCommand<MenuItem>(async (item, t) =>
        {
            // Each id is tested by its own if statement, and an id that matches none of them does
            // nothing.
            if (item.Id == MenuItem.MENU_CALENDAR)
            {
                NavigationService.Navigate<CalendarViewModel>();
            }

            if(item.Id == MenuItem.MENU_PATIENTLIST)
            {
                NavigationService.Navigate<PatientListViewModel>();
            }

            if (item.Id == MenuItem.MENU_MEDIA)
            {
                NavigationService.Navigate<MediaViewModel>();
            }

            if (item.Id == MenuItem.MENU_TASKS)
            {
                NavigationService.Navigate<TasksViewModel>();
            }

            if (item.Id == MenuItem.MENU_SETTINGS)
            {
                NavigationService.Navigate<SettingsViewModel>();
            }

            if (item.Id == MenuItem.MENU_INFO)
            {
                NavigationService.Navigate<InfoViewModel>();
            }

            if (item.Id == MenuItem.MENU_LOGOFF)
            {
                // The count comes from GetDataOnSuccess, and the confirmation appears only when it
                // is above zero.
                int mediaToDo = Mvx.Resolve<IMediaService>().GetToDoMediaItemsCount().GetDataOnSuccess();
                if (mediaToDo > 0)
                {
                    // Example: a count of 1 uses the singular sentence, while a count of 3 builds
                    // the plural one with 3 inserted; both end with the same question.
                    bool answer = await UserDialogs.Instance.ConfirmAsync((mediaToDo == 1 ? "Er is nog 1 item dat geüpload moet" : $"Er zijn nog {mediaToDo} items die geüpload moeten") + " worden. Wilt u toch uitloggen?", null, "Ja", "Nee");
                    if (!answer)
                    {
                        // Declining stops here, so neither the analytics event nor the logout
                        // message is sent.
                        return;
                    }
                }

                Analytics.TrackEvent("Event_Menu_LogOut");
                // This logout type differs from the clean logout on the settings screen, which
                // also deletes device info and media before it publishes.
                Mvx.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.LogOut));
            }
        });
    }
}
