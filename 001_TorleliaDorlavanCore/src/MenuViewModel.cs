using System.Collections.Generic;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

namespace Torlelia.Dorlavan.Core
{
    /// <summary>
    /// Side menu; each item id maps to a screen or to logout.
    /// </summary>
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
                new MenuItem("calendar", "Agenda", "icon_calendar"),
                new MenuItem("tasks", "Taken en Signaleringen", "icon_tasks"),
                new MenuItem("patientlist", "Patiënten", "icon_group"),
                new MenuItem("media", "Media", "icon_play"),
                new MenuItem("info", "Info", "icon_info"),
                new MenuItem("settings", "Instellingen", "icon_settings"),
                new MenuItem("logoff", "Uitloggen", "icon_exit")
            };
        }

        List<MenuItem> _items;
        public List<MenuItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Ids are compared against the strings defined in Prepare; an unknown id does nothing.
        /// </summary>
        public IMvxAsyncCommand<MenuItem> MenuItemClickCommand => new MvxAsyncCommand<MenuItem>(async (item, t) =>
        {
            if (item.Id == "calendar")
            {
                NavigationService.Navigate<CalendarViewModel>();
            }

            if(item.Id == "patientlist")
            {
                NavigationService.Navigate<PatientListViewModel>();
            }

            if (item.Id == "media")
            {
                NavigationService.Navigate<MediaViewModel>();
            }

            if (item.Id == "tasks")
            {
                NavigationService.Navigate<TasksViewModel>();
            }

            if (item.Id == "settings")
            {
                NavigationService.Navigate<SettingsViewModel>();
            }

            if (item.Id == "info")
            {
                NavigationService.Navigate<InfoViewModel>();
            }

            // Logout does not navigate here; it only publishes the message for handlers elsewhere.
            if (item.Id == "logoff")
            {
                // The count is read synchronously; only when it is above zero is the user asked to
                // confirm.
                int mediaToDo = Mvx.Resolve<IMediaService>().GetToDoMediaItemsCount().GetDataOnSuccess();
                if (mediaToDo > 0)
                {
                    // Singular and plural wording, e.g. 3 gives "Er zijn nog 3 items".
                    bool answer = await UserDialogs.Instance.ConfirmAsync((mediaToDo == 1 ? "Er is nog 1 item dat geüpload moet" : $"Er zijn nog {mediaToDo} items die geüpload moeten") + " worden. Wilt u toch uitloggen?", null, "Ja", "Nee");
                    if (!answer)
                    {
                        return;
                    }
                }

                Analytics.TrackEvent("Event_Menu_LogOut");
                Mvx.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.LogOut));
            }
        });
    }
}
