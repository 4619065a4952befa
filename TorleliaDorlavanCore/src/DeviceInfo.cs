/*
 * Plain device registration data; Platform is an int whose meanings come from the constants: 0
 * unknown, 1 iOS, 2 Android.
 */
namespace Torlelia.Dorlavan.Core
{
	public class DeviceInfo
	{
        public const int DEVICEPLATFORM_UNKNOWN = 0;
        public const int DEVICEPLATFORM_IOS = 1;
        public const int DEVICEPLATFORM_ANDROID = 2;
        
        public string DeviceId { get; set; }
		public string DevicePushId { get; set; }
		public string DeviceName { get; set; }
		public int Platform { get; set; }
		public bool Notifications { get; set; }
		public bool AppointmentNotifications { get; set; }
		public int AppointmentNotificationsTime { get; set; }
    }
}
