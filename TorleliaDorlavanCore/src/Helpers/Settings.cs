/*
 * Exposes each app preference as a static property backed by the platform settings store from
 * Plugin.Settings, so values persist across launches. Every getter returns a fixed default until a
 * value is first saved. Enum settings are stored as their int value and cast back on read.
 * AccessToken is the one property kept only in memory.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Torlelia.Dorlavan.Core.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Used by ServerEndpoint only while nothing has been saved under its key, so assigning
        /// that property overrides it.
        /// </summary>
        private static readonly string ServerEndpointDefault = "https://mobile-api.example"; // => Production

        /// <summary>
        /// Resolved through CrossSettings.Current on every access rather than cached, so every
        /// property reads and writes the current platform store.
        /// </summary>
        private static ISettings AppSettings =>
            CrossSettings.Current;

        /// <summary>
        /// Each key is the property's own name via nameof, so renaming a property changes its key
        /// and orphans any value stored under the old name.
        /// </summary>
        public static string DeviceId
        {
            get => AppSettings.GetValueOrDefault(nameof(DeviceId), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(DeviceId), value);
        }

        public static string DevicePushId
        {
            get => AppSettings.GetValueOrDefault(nameof(DevicePushId), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(DevicePushId), value);
        }

        public static bool UserStored
        {
            get => AppSettings.GetValueOrDefault(nameof(UserStored), false);
            set => AppSettings.AddOrUpdateValue(nameof(UserStored), value);
        }

        /// <summary>
        /// Defaults to true, so a fresh install reports that activation is still needed until
        /// something clears it.
        /// </summary>
        public static bool DeviceNeedsActivation
        {
            get => AppSettings.GetValueOrDefault(nameof(DeviceNeedsActivation), true);
            set => AppSettings.AddOrUpdateValue(nameof(DeviceNeedsActivation), value);
        }

        public static string UserDeviceToken
        {
            get => AppSettings.GetValueOrDefault(nameof(UserDeviceToken), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(UserDeviceToken), value);
        }

        public static string ServerEndpoint
        {
            get => AppSettings.GetValueOrDefault(nameof(ServerEndpoint), ServerEndpointDefault);
            set => AppSettings.AddOrUpdateValue(nameof(ServerEndpoint), value);
        }

        /// <summary>
        /// Stored as an int, so reordering members would reinterpret values already saved:
        /// Production is 0 and Test is 1.
        /// </summary>
        public enum EndpointTypeEnum
        {
            Production,
            Test
        }

        /// <summary>
        /// The stored int is cast without validation, so an out-of-range number yields an unnamed
        /// enum value rather than an error.
        /// </summary>
        public static EndpointTypeEnum EndpointType
        {
            get => (EndpointTypeEnum)AppSettings.GetValueOrDefault(nameof(EndpointType), (int)EndpointTypeEnum.Production);
            set => AppSettings.AddOrUpdateValue(nameof(EndpointType), (int)value);
        }

        /// <summary>
        /// A plain auto-property, so it is empty after every restart, while RefreshToken below
        /// survives in the settings store.
        /// </summary>
        public static string AccessToken { get; set; }              // We don't store it in settings, only in memory because of security
        public static string RefreshToken
        {
            get => AppSettings.GetValueOrDefault(nameof(RefreshToken), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(RefreshToken), value);
        }
        public static string ActivityTimeStamp
        {
            get => AppSettings.GetValueOrDefault(nameof(ActivityTimeStamp), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(ActivityTimeStamp), value);
        }
        public static string UserPincode
        {
            get => AppSettings.GetValueOrDefault(nameof(UserPincode), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(UserPincode), value);
        }
        public static bool UseFingerprintLogin
        {
            get => AppSettings.GetValueOrDefault(nameof(UseFingerprintLogin), false);
            set => AppSettings.AddOrUpdateValue(nameof(UseFingerprintLogin), value);
        }
        public static bool ShowActivePatients
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowActivePatients), true);
            set => AppSettings.AddOrUpdateValue(nameof(ShowActivePatients), value);
        }
        public static bool ShowOwnPatients
        {
            get => AppSettings.GetValueOrDefault(nameof(ShowOwnPatients), true);
            set => AppSettings.AddOrUpdateValue(nameof(ShowOwnPatients), value);
        }
        public static int AutoLogOffTimespan
        {
            // Timespan in minutes
            get => AppSettings.GetValueOrDefault(nameof(AutoLogOffTimespan), 10);
            set => AppSettings.AddOrUpdateValue(nameof(AutoLogOffTimespan), value);
        }
        public static bool IsAbakusUser
        {
            get => AppSettings.GetValueOrDefault(nameof(IsAbakusUser), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsAbakusUser), value);
        }

        /// <summary>
        /// Member order sets the stored numbers: Medium 0, Low 1, High 2. Appending is harmless,
        /// but inserting or reordering changes what saved settings mean.
        /// </summary>
        public enum PhotoVideoQuality
        {
            Medium,
            Low,
            High
        }

        /// <summary>
        /// Defaults to Medium (0), whereas PhotoTakeQuality below defaults to High (2).
        /// </summary>
        public static PhotoVideoQuality VideoRecordingQuality
        {
            get => (PhotoVideoQuality)AppSettings.GetValueOrDefault(nameof(VideoRecordingQuality), (int)PhotoVideoQuality.Medium);
            set => AppSettings.AddOrUpdateValue(nameof(VideoRecordingQuality), (int)value);
        }

        public static PhotoVideoQuality PhotoTakeQuality
        {
            get => (PhotoVideoQuality)AppSettings.GetValueOrDefault(nameof(PhotoTakeQuality), (int)PhotoVideoQuality.High);
            set => AppSettings.AddOrUpdateValue(nameof(PhotoTakeQuality), (int)value);
        }

        public enum WeekViewType
        {
            Workweek,
            Week
        }

        /// <summary>
        /// Defaults to Workweek, which is 0 in the stored int form.
        /// </summary>
        public static WeekViewType WeekView
        {
            get => (WeekViewType)AppSettings.GetValueOrDefault(nameof(WeekView), (int)WeekViewType.Workweek);
            set => AppSettings.AddOrUpdateValue(nameof(WeekView), (int)value);
        }

        public enum CalendarItemTextColorType
        {
            Dark,
            Light
        }

        /// <summary>
        /// Defaults to Dark, which is 0 in the stored int form.
        /// </summary>
        public static CalendarItemTextColorType CalendarItemTextColor
        {
            get => (CalendarItemTextColorType)AppSettings.GetValueOrDefault(nameof(CalendarItemTextColor), (int)CalendarItemTextColorType.Dark);
            set => AppSettings.AddOrUpdateValue(nameof(CalendarItemTextColor), (int)value);
        }
    }
}
