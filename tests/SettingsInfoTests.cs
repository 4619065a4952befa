/*
 * Checks the settings and info screens on an in-process phone. Choices made through dialogs are
 * kept in Settings, sent to the server's device record and followed by the calendar view, and info
 * rows open their pages. OnScreen signs in, activates, shows the main screen and opens one drawer
 * item, returning a PhoneHost that the caller disposes. The last two tests build a
 * SettingsViewModel directly on the device thread, answer its dialogs through the phone and read
 * Settings after each answer.
 */
using System;
using System.Linq;
using System.Threading;
using Com.Syncfusion.Schedule;
using Com.Syncfusion.Schedule.Enums;
using MvvmCross;
using MvvmCross.Navigation;
using StandIn;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Core.Helpers;
using Torlelia.Dorlavan.Droid;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    public class SettingsInfoTests
    {
        /// <summary>Signs jvdberg in on an activated phone, shows the main screen and opens a screen from the drawer menu.</summary>
        static PhoneHost OnScreen(string menu, string title)
        {
            // The phone is returned undisposed; the calling test owns it through a using
            // declaration.
            var phone = new PhoneHost();
            var auth = Mvx.IoCProvider.Resolve<IAuthDataService>();
            Assert.True(auth.AuthenticateUser("jvdberg", "Welkom01").Result.Success);
            Assert.True(auth.ActivateUser(phone.Api.ActivationCode(Settings.DeviceId).Value).Result.Success);
            phone.Device.Run(() => Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<MainViewModel>());
            // The main screen opens on the agenda, and waiting for it keeps the menu tap from
            // racing that load.
            WaitFor(phone, "MainView: Agenda");
            Open(phone, menu, title);
            return phone;
        }

        static void Open(PhoneHost phone, string menu, string title)
        {
            phone.Menu(menu);
            WaitFor(phone, "MainView: " + title);
        }

        /// <summary>The calendar's loading and the drawer's closing run on after the screen first goes idle.</summary>
        static void WaitFor(PhoneHost phone, string screen)
        {
            // Polls until the title shows, then also waits for idle so that work started after it
            // appeared settles too.
            phone.WaitFor(shown => shown.StartsWith("== " + screen));
            phone.WaitIdle();
        }

        /// <summary>The server's record of the device whose record the app keeps (its cache outlives one app start in a test run).</summary>
        static DeviceInfo ServerRecord() => Mvx.IoCProvider.Resolve<IGeneralDataService>()
            .GetDeviceInfo(Mvx.IoCProvider.Resolve<IDeviceInfoService>().GetCurrentDeviceInfo().Result.Data.DeviceId).Result.Data;

        [Fact]
        public void SettingsAreStoredAndFollowed()
        {
            using var phone = OnScreen("settings", "Instellingen");
            Assert.Contains("version TextView \"Version: 1.0\"", phone.Screen);

            // Taps toggle switches or open choice dialogs, and Answer picks an option by its
            // label.
            phone.Tap("notifications").Tap("appointment_notifications").Tap("appointment_notification_time").Answer("1.5 uur");
            phone.Tap("app_timeout_time").Answer("1 uur").Tap("photo_quality").Answer("Laag").Tap("video_quality").Answer("Hoog");
            // The fingerprint switch needs a touch answer to stay on.
            phone.Tap("calendar_week_view").Answer("Week").Tap("calendar_text_color").Answer("Licht").Tap("fingerprint").Answer("touch");
            var screen = phone.Screen;
            foreach (var shown in new[] { "notifications Switch [x]", "appointment_notifications Switch [x]", "appointment_notification_time TextView \"1.5 uur\"",
                "app_timeout_time TextView \"1 uur\"", "photo_quality TextView \"Laag\"", "video_quality TextView \"Hoog\"", "calendar_week_view TextView \"Week\"",
                "calendar_text_color TextView \"Licht\"", "fingerprint Switch [x]" })
                Assert.Contains(shown, screen);
            // The server's record holds the notification choices, with 1.5 uur stored as 90
            // minutes, while the 1 uur timeout becomes 60 in Settings.
            var record = ServerRecord();
            Assert.True(record.Notifications && record.AppointmentNotifications);
            Assert.Equal(90, record.AppointmentNotificationsTime);
            Assert.Equal(60, Settings.AutoLogOffTimespan);
            Assert.True(Settings.UseFingerprintLogin);
            // A push id is created as a GUID and sent to the server in the record.
            Assert.True(Guid.TryParse(Settings.DevicePushId, out _));
            Assert.Equal(Settings.DevicePushId, record.DevicePushId);

            // Copy puts the push id on the clipboard with a toast, and quick support opens another
            // app by intent.
            phone.Tap("copy_push_id").Tap("quick_support");
            Assert.Equal(Settings.DevicePushId, Xamarin.Essentials.Clipboard.Text);
            Assert.Contains("toast: Copied PushId to clipboard", Phone.Shown);
            Assert.Contains("opened: android.intent.action.MAIN nl.torlelia.quicksupport", Phone.Shown);

            // The calendar's second tab shows the schedule, which follows the Week and Licht
            // choices.
            Open(phone, "calendar", "Agenda");
            phone.Item("tabs", 1);
            var schedule = phone.Device.Find<SfSchedule>("SfSchedule");
            Assert.Equal(ScheduleView.WeekView, schedule.ScheduleView);
            Assert.Equal(StyleHelper.TextDroidColorLight.ToArgb(), schedule.AppointmentStyle.TextColor);

            Open(phone, "settings", "Instellingen");
            // Nee on the full logout question stays on settings; Ja clears the stored user and
            // refresh token and returns to the first login.
            phone.Tap("full_logout").Answer("Nee");
            Assert.StartsWith("== MainView: Instellingen", phone.Screen);
            phone.Tap("full_logout").Answer("Ja");
            Assert.StartsWith("== FirstLoginView", phone.Screen);
            Assert.False(Settings.UserStored);
            Assert.Equal(string.Empty, Settings.RefreshToken);
        }

        [Fact]
        public void InfoItemsOpenTheirPages()
        {
            using var phone = OnScreen("info", "Info");
            // Five info rows; row 3 opens its page through a VIEW intent.
            Assert.Contains("info_list MvxListView 5 items", phone.Screen);
            phone.Item("info_list", 3);
            Assert.Equal("opened: android.intent.action.VIEW https://www.vendor.example/wp-content/uploads/2019/03/Algemene-voorwaarden.pdf", Phone.Shown.Last());
        }

        [Fact]
        public void TimeLabelsMapToMinutesBothWays()
        {
            using var phone = new PhoneHost();
            var vm = phone.Device.Run(() => new SettingsViewModel());
            // Answers run in order, so Annuleren comes after 2 uur and keeps the 120 minutes that
            // choice set, which shows as 2 uur.
            foreach (var (label, minutes) in new[] { ("1 min", 1), ("5 min", 5), ("10 min", 10), ("15 min", 15), ("30 min", 30), ("1 uur", 60), ("1.5 uur", 90), ("2 uur", 120), ("Annuleren", 120) })
            {
                phone.Device.Run(() => vm.SelectAppTimeOutTimeCommand.Execute());
                phone.Answer(label);
                Assert.Equal(minutes, Settings.AutoLogOffTimespan);
                // For every other label, the text reads back the label just picked.
                Assert.Equal(minutes == 120 ? "2 uur" : label, vm.AppTimeOutTimeText);
            }
            Settings.AutoLogOffTimespan = 45;
            // A minute count with no label shows as ?, and the text follows Settings when it
            // changes outside the dialog.
            Assert.Equal("?", vm.AppTimeOutTimeText);
        }

        [Fact]
        public void ChoicesAreKeptOnCancelAndFingerprintNeedsATouch()
        {
            using var phone = new PhoneHost();
            var vm = phone.Device.Run(() => new SettingsViewModel());
            // The defaults before any choice.
            Assert.Equal(("Hoog", "Gemiddeld", "Werkweek", "Donker"), (vm.PhotoTakeSettingsText, vm.VideoRecordingSettingsText, vm.CalendarWeekViewText, vm.CalendarItemTextColorText));
            var commands = new Func<MvvmCross.Commands.IMvxCommand>[] { () => vm.SelectPhotoQualityCommand, () => vm.SelectVideoQualityCommand, () => vm.SelectCalendarWeekViewCommand, () => vm.SelectCalendarItemTextColorCommand };
            // The first round picks a new value for each of the four commands; the second answers
            // Annuleren to each, which must keep those values.
            foreach (var answers in new[] { new[] { "Gemiddeld", "Laag", "Week", "Licht" }, new[] { "Annuleren", "Annuleren", "Annuleren", "Annuleren" } })
            {
                for (var i = 0; i < commands.Length; i++)
                {
                    phone.Device.Run(() => commands[i]().Execute());
                    phone.Answer(answers[i]);
                }
            }
            Assert.Equal((Settings.PhotoVideoQuality.Medium, Settings.PhotoVideoQuality.Low, Settings.WeekViewType.Week, Settings.CalendarItemTextColorType.Light),
                (Settings.PhotoTakeQuality, Settings.VideoRecordingQuality, Settings.WeekView, Settings.CalendarItemTextColor));
            Assert.Equal(("Gemiddeld", "Laag", "Week", "Licht"), (vm.PhotoTakeSettingsText, vm.VideoRecordingSettingsText, vm.CalendarWeekViewText, vm.CalendarItemTextColorText));

            foreach (var (touch, on) in new[] { ("other finger", false), ("touch", true) })
            {
                // Turning fingerprint on asks for a touch; a different finger leaves the setting
                // off, and a touch turns it on.
                phone.Device.Run(() => vm.UseFingerPrint = true);
                phone.Answer(touch);
                Assert.Equal(on, Settings.UseFingerprintLogin);
            }
            // Turning it off asks nothing and stays off.
            phone.Device.Run(() => vm.UseFingerPrint = false);
            Assert.Null(Phone.Pending);
            Assert.False(vm.UseFingerPrint);

            // With an empty push id, copying shows a toast saying so instead.
            Settings.DevicePushId = string.Empty;
            phone.Device.Run(() => vm.CopyPushIdToClipboardCommand.Execute());
            Assert.Equal("toast: PushId is empty", Phone.Shown.Last());
        }
    }
}
