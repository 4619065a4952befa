/*
 * Backs the settings screen, which draws on two stores. Per-device options (the two notification
 * switches and the appointment reminder time) live in a DeviceInfo that Prepare loads from the
 * device info service and SaveSettings pushes back. App-wide options (auto log-off, photo and
 * video quality, week view, text colour, fingerprint login) are written straight to the Settings
 * helper. Each editable option pairs a display-text property with a setter or command that asks
 * the user, stores the new value, logs an analytics event and raises the text property. Minute
 * values and quality levels are mapped to and from their Dutch labels through the shared min* and
 * quality* fields.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Sharpnado.Tasks;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;
using Microsoft.AppCenter.Analytics;

namespace Torlelia.Dorlavan.Core
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until Prepare finishes loading, or if the load yields no data; every member
        /// that uses it checks for null first.
        /// </summary>
        DeviceInfo _device;
        /// <summary>
        /// Each min* label both fills the timespan action sheet and is matched to translate the
        /// pick back into minutes, so the labels must stay distinct and agree with getTimeSpanText
        /// and askForTimespan.
        /// </summary>
        string min120 = "2 uur";
        string min90 = "1.5 uur";
        string min60 = "1 uur";
        string min30 = "30 min";
        string min15 = "15 min";
        string min10 = "10 min";
        string min5 = "5 min";
        string min1 = "1 min";
        string qualityLow = "Laag";
        string qualityHigh = "Hoog";
        string qualityMedium = "Gemiddeld";

        public SettingsViewModel()
        {
            Title = "Instellingen";
        }

        /// <summary>
        /// Because this is async void, base.Prepare returns before the device info arrives; the
        /// view binds first and is refreshed once loading ends.
        /// </summary>
        public override async void Prepare()
        {
            base.Prepare();

            _device = (await MvvmCross.Mvx.Resolve<IDeviceInfoService>().GetCurrentDeviceInfo()).GetDataOnSuccess();
            // Raises every property because the switches and the reminder text all depend on
            // _device, which was null when the view first bound.
            this.RaiseAllPropertiesChanged();
        }

        protected override bool IsRootViewModel => true;

        public string VersionLabelText
        {
            get { return "Version: " + MvvmCross.Mvx.Resolve<IAppInfoService>().GetAppVersion().GetDataOnSuccess(); }
        }

        public string AppointmentNotoficationsTimeText
        {
            // A missing device gives 0, which has no label, so the text shows "?".
            get { return getTimeSpanText(_device?.AppointmentNotificationsTime ?? 0); }
        }

        public string AppTimeOutTimeText
        {
            get { return getTimeSpanText(Settings.AutoLogOffTimespan); }
        }

        public string PhotoTakeSettingsText
        {
            get { return getVideoPhotoQualityText(Settings.PhotoTakeQuality); }
        }
        public string VideoRecordingSettingsText
        {
            get { return getVideoPhotoQualityText(Settings.VideoRecordingQuality); }
        }

        public bool UseAppointmentNotofications
        {
            // Reads false while _device is null. In that case the setter still logs and raises the
            // change, but stores and saves nothing.
            get { return _device?.AppointmentNotifications ?? false; }
            set
            {
                if (value)
                    Analytics.TrackEvent("Event_Settings_TurnAppointmentNotificationsOn");
                else
                    Analytics.TrackEvent("Event_Settings_TurnAppointmentNotificationsOff");

                if (_device != null)
                    _device.AppointmentNotifications = value;
                RaisePropertyChanged(() => UseAppointmentNotofications);
                // SaveSettings persists only the device info, which is where this switch lives.
                SaveSettings();
            }
        }

        public bool UseNotofications
        {
            get { return _device?.Notifications ?? false; }
            set
            {
                if (value)
                    Analytics.TrackEvent("Event_Settings_TurnNotificationsOn");
                else
                    Analytics.TrackEvent("Event_Settings_TurnNotificationsOff");

                if (_device != null)
                    _device.Notifications = value;
                RaisePropertyChanged(() => UseNotofications);
                // Like the appointment switch, this value is persisted through the device info
                // rather than through Settings.
                SaveSettings();
            }
        }

        public IMvxCommand CopyPushIdToClipboardCommand => new MvxCommand(CopyPushIdToClipboard);
        public void CopyPushIdToClipboard()
        {
            // A null or empty push id shows a toast instead of copying anything.
            if (string.IsNullOrEmpty(Settings.DevicePushId))
            {
                UserDialogs.Instance.Toast("PushId is empty");
                return;
            }

            // The clipboard task is not awaited, so the confirmation toast appears straight away.
            Xamarin.Essentials.Clipboard.SetTextAsync(Settings.DevicePushId);
            UserDialogs.Instance.Toast("Copied PushId to clipboard");
        }

        public bool UseFingerPrint
        {
            get { return Settings.UseFingerprintLogin; }
            set { SetFingerprintEnabled(value); }
        }

        public string CalendarWeekViewText
        {
            get
            {
                // Any value other than Workweek is shown as "Week".
                if (Settings.WeekView == Settings.WeekViewType.Workweek)
                    return "Werkweek";

                return "Week";
            }
        }

        public IMvxCommand SelectCalendarWeekViewCommand => new MvxCommand(async () =>
                                                                               {
                                                                                   string view_workweek = "Werkweek";
                                                                                   string view_week = "Week";
                                                                                   var choice = await UserDialogs.Instance.ActionSheetAsync("Week weergave", "Annuleren", null, null, view_workweek, view_week);
                                                                                   // On cancel the result matches neither label, so the
                                                                                   // setting stays as it was; the text is still raised
                                                                                   // again.
                                                                                   if (choice == view_workweek)
                                                                                       Settings.WeekView = Settings.WeekViewType.Workweek;
                                                                                   else if (choice == view_week)
                                                                                       Settings.WeekView = Settings.WeekViewType.Week;

                                                                                   await RaisePropertyChanged(() => CalendarWeekViewText);
                                                                               });



        public string CalendarItemTextColorText
        {
            get
            {
                // Any value other than Dark is shown as "Licht".
                if (Settings.CalendarItemTextColor == Settings.CalendarItemTextColorType.Dark)
                    return "Donker";

                return "Licht";
            }
        }

        public IMvxCommand SelectCalendarItemTextColorCommand => new MvxCommand(async () =>
                                                                               {
                                                                                   string textcolor_dark = "Donker";
                                                                                   string textcolor_light = "Licht";
                                                                                   var choice = await UserDialogs.Instance.ActionSheetAsync("Afspraak tekstkleur", "Annuleren", null, null, textcolor_dark, textcolor_light);
                                                                                   if (choice == textcolor_dark)
                                                                                       Settings.CalendarItemTextColor = Settings.CalendarItemTextColorType.Dark;
                                                                                   else if (choice == textcolor_light)
                                                                                       Settings.CalendarItemTextColor = Settings.CalendarItemTextColorType.Light;

                                                                                   await RaisePropertyChanged(() => CalendarItemTextColorText);
                                                                               });


        /// <summary>
        /// Turning login on while it is off first needs a successful fingerprint scan; a failed or
        /// canceled scan leaves it off. Every other case skips the scan, writes the requested value
        /// directly and logs the off event.
        /// </summary>
        async void SetFingerprintEnabled(bool enabled)
        {
            if (!Settings.UseFingerprintLogin && enabled)
            {
                var fingerprint = MvvmCross.Mvx.Resolve<Plugin.Fingerprint.Abstractions.IFingerprint>();

                var authRequestConfig =
                    new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Inloggen met vingerafdruk", "Inloggen")
                    {
                        CancelTitle = "Annuleren",
                        FallbackTitle = "Gebruik pincode",
                    };

                var fingerPrintResult = await fingerprint.AuthenticateAsync(authRequestConfig);

                if (fingerPrintResult.Authenticated)
                {
                    Analytics.TrackEvent("Event_Settings_TurnFingerprintOn");
                    Settings.UseFingerprintLogin = true;
                }
            }
            else
            {
                Analytics.TrackEvent("Event_Settings_TurnFingerprintOff");
                Settings.UseFingerprintLogin = enabled;
            }

            // Raised even when the scan failed, so a switch the user flipped returns to the stored
            // value.
            RaisePropertyChanged(() => UseFingerPrint);
            SaveSettings();
        }


        public IMvxCommand SelectAppTimeOutTimeCommand => new MvxCommand(async () =>
        {
            var answer = await askForTimespan("App time-out tijd");
            // -1 means the sheet was canceled or no label matched, so the stored timeout stays
            // unchanged.
            if (answer == -1)
                return;

            Settings.AutoLogOffTimespan = answer;
            Analytics.TrackEvent("Event_Settings_EditTimeOut");
            RaisePropertyChanged(() => AppTimeOutTimeText);
            SaveSettings();
        });

        public IMvxCommand FullLogOutCommand => new MvxCommand(async () =>
        {
            bool confirmed = await UserDialogs.Instance.ConfirmAsync("Wilt u het huidige account loskoppelen van dit toestel?", null, "Ja", "Nee");
            if (confirmed)
            {
                Analytics.TrackEvent("Event_Settings_FullLogOut");

                // Device info is deleted and awaited before the media cleanup starts and before
                // the log-out message goes out.
                await HandleAndIgnoreResult(MvvmCross.Mvx.IoCProvider.Resolve<IDeviceInfoService>().DeleteCurrentDeviceInfo());

                // TaskMonitor runs the media deletion in the background, so the log-out message is
                // published without waiting for it.
                TaskMonitor.Create(MvvmCross.Mvx.IoCProvider.Resolve<IMediaService>().DeleteAllMediaItems());

                // The log-out itself is left to subscribers of this message; this command only
                // publishes it with the clean type.
                MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.CleanLogOut));
            }

        });

        /// <summary>
        /// Unlike the other commands, this one is an MvxAsyncCommand, so its execution awaits the
        /// support service call.
        /// </summary>
        public IMvxCommand StartQuickSupportCommand => new MvxAsyncCommand(async () =>
                                                                           {
                                                                               Analytics.TrackEvent("Event_Settings_ShowQuickSupport");

                                                                               await MvvmCross.Mvx.Resolve<IQuickSupportService>().StartQuickSupport();
                                                                           });

        public IMvxCommand SelectAppointmentNotificationTimeCommand => new MvxCommand(async () =>
        {
            var answer = await askForTimespan("Afspraak Notificatie tijd");
            if (answer == -1)
                return;

            Analytics.TrackEvent("Event_Settings_EditAppointmentNotificationsTime");
            // The time is stored only on the device info. Without a device, only the analytics
            // event and the redraw happen.
            if (_device != null)
                _device.AppointmentNotificationsTime = answer;
            RaisePropertyChanged(() => AppointmentNotoficationsTimeText);
            SaveSettings();
        });

        public IMvxCommand SelectVideoQualityCommand => new MvxCommand(async () =>
        {
            var answer = await askForVideoPhotoQuality("Video kwaliteit", Settings.VideoRecordingQuality);
            // askForVideoPhotoQuality returns the current value on cancel. A cancel and a repeat
            // of the same level therefore both leave here without logging anything.
            if (answer == Settings.VideoRecordingQuality)
                return;

            Analytics.TrackEvent("Event_Settings_EditVideoQuality");
            // Quality is an app-wide setting, so SaveSettings is not called here.
            Settings.VideoRecordingQuality = answer;
            RaisePropertyChanged(() => VideoRecordingSettingsText);
        });

        public IMvxCommand SelectPhotoQualityCommand => new MvxCommand(async () =>
        {
            var answer = await askForVideoPhotoQuality("Foto kwaliteit", Settings.PhotoTakeQuality);
            if (answer == Settings.PhotoTakeQuality)
                return;

            Analytics.TrackEvent("Event_Settings_EditPhotoQuality");
            Settings.PhotoTakeQuality = answer;
            RaisePropertyChanged(() => PhotoTakeSettingsText);
        });

        /// <summary>
        /// As async void, callers carry on before the save completes. Nothing is sent while _device
        /// is null.
        /// </summary>
        async void SaveSettings()
        {
            //device
            if (_device != null)
                await MvvmCross.Mvx.Resolve<IDeviceInfoService>().SaveCurrentDeviceInfo(_device);
        }

        /// <summary>
        /// Only the eight minute values offered in askForTimespan have labels; for example, 45
        /// shows "?".
        /// </summary>
        string getTimeSpanText(int timespan) => timespan switch
        {
            1 => min1,
            5 => min5,
            10 => min10,
            15 => min15,
            30 => min30,
            60 => min60,
            90 => min90,
            120 => min120,
            _ => "?",
        };

        async Task<int> askForTimespan(string title)
        {
            var list = new[] { min1, min5, min10, min15, min30, min60, min90, min120 };
            var choice = await UserDialogs.Instance.ActionSheetAsync(title, "Annuleren", null, null, list);

            // The picked label is compared by value against each field, so "1.5 uur" gives 90. A
            // cancel returns a string that matches no label, which gives -1.
            return choice switch
            {
                var s when s == min1 => 1,
                var s when s == min5 => 5,
                var s when s == min10 => 10,
                var s when s == min15 => 15,
                var s when s == min30 => 30,
                var s when s == min60 => 60,
                var s when s == min90 => 90,
                var s when s == min120 => 120,
                _ => -1,
            };
        }

        /// <summary>
        /// defaultValue is returned on cancel, so callers detect "no change" by comparing the
        /// result with the current setting.
        /// </summary>
        async Task<Settings.PhotoVideoQuality> askForVideoPhotoQuality(string title, Settings.PhotoVideoQuality defaultValue)
        {
            var list = new[] { qualityLow, qualityMedium, qualityHigh };
            var choice = await UserDialogs.Instance.ActionSheetAsync(title, "Annuleren", null, null, list);

            return choice switch
            {
                var s when s == qualityLow => Settings.PhotoVideoQuality.Low,
                var s when s == qualityMedium => Settings.PhotoVideoQuality.Medium,
                var s when s == qualityHigh => Settings.PhotoVideoQuality.High,
                _ => defaultValue,
            };
        }

        /// <summary>
        /// Anything other than Low or High, Medium included, is shown as "Gemiddeld".
        /// </summary>
        string getVideoPhotoQualityText(Settings.PhotoVideoQuality value) => value switch
        {
            Settings.PhotoVideoQuality.Low => qualityLow,
            Settings.PhotoVideoQuality.High => qualityHigh,
            _ => qualityMedium,
        };
    }
}
