/*
 * Gives this install a persistent ID and keeps the server's device record for it in a static cache
 * that all instances share. GetCurrentDeviceInfo looks the record up by that ID, registers a new
 * record when the server reports it missing, and caches the result. The update, save and delete
 * methods all go through an IGeneralDataService resolved from the container.
 */
using System;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;
using Xamarin.Essentials;

namespace Torlelia.Dorlavan.Core
{
    public class DeviceInfoService : IDeviceInfoService
    {
        /// <summary>
        /// Static, so every instance shares one record. It is set only after a successful lookup or
        /// save, so a failure is retried on the next call.
        /// </summary>
        static DeviceInfo _cachedDeviceInfo;

        public DeviceInfoService()
        {
        }

        public string DeviceId
        {
            get
            {
                string id = Settings.DeviceId;
                // The first read generates a 32-hex-digit GUID without hyphens and stores it, so
                // later reads and restarts return the same ID.
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    Settings.DeviceId = id;
                }

                return id;
            }
        }

        public async Task<Result<DeviceInfo>> GetCurrentDeviceInfo()
        {
            // Until a record is held, the lookup runs here, so a record the server does not know
            // yet is registered on any call, also after a failed lookup or save.
            if (_cachedDeviceInfo == null)
            {
                Result<DeviceInfo> info = await MvvmCross.Mvx.Resolve<IGeneralDataService>().GetDeviceInfo(DeviceId);
                // ERROR_CODE_DEVICE_NOT_FOUND from the lookup starts registration of a new record;
                // any other result is returned as is.
                if (!info.Success && info.ErrorCode == ResultErrorCodes.ERROR_CODE_DEVICE_NOT_FOUND)
                {
                    // The new record gets the device name, the platform and the notification
                    // defaults before it is saved.
                    DeviceInfo newDevice = new DeviceInfo();
                    newDevice.DeviceId = DeviceId;
                    enrichDeviceInfo(newDevice);
                    newDevice.Notifications = false;
                    newDevice.AppointmentNotifications = false;
                    newDevice.AppointmentNotificationsTime = 10;
                    var r = await SaveCurrentDeviceInfo(newDevice);
                    // On a failed save, the lookup result is returned and nothing is cached.
                    if (!r.Success)
                        return info;

                    _cachedDeviceInfo = newDevice;
                }
                else if (!info.Success)
                    return info;
            }

            // The cache is still empty here only when the first lookup succeeded. The record is
            // fetched again, given the local name and platform if the server has no name for it,
            // and then cached.
            if (_cachedDeviceInfo == null)
            {
                var result = await MvvmCross.Mvx.Resolve<IGeneralDataService>().GetDeviceInfo(DeviceId);
                if (result.Success)
                {
                    if (string.IsNullOrEmpty(result.Data.DeviceName))
                        enrichDeviceInfo(result.Data);
                    _cachedDeviceInfo = result.Data;
                }

                return result;
            }
            else
                return Result<DeviceInfo>.SuccessResult(_cachedDeviceInfo);
        }

        void enrichDeviceInfo(DeviceInfo device)
        {
            device.DeviceName = Xamarin.Essentials.DeviceInfo.Name;
            // Platforms other than Android and iOS are stored as unknown.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android)
                device.Platform = DeviceInfo.DEVICEPLATFORM_ANDROID;
            else if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
                device.Platform = DeviceInfo.DEVICEPLATFORM_IOS;
            else
                device.Platform = DeviceInfo.DEVICEPLATFORM_UNKNOWN;
        }

        public async Task<Result> UpdateCurrentDeviceInfo(Action<DeviceInfo> updateStatement)
        {
            // The update is applied to the record from GetCurrentDeviceInfo and then saved. If
            // that record cannot be fetched, nothing is saved.
            var r = await GetCurrentDeviceInfo();
            if (!r.Success)
                return r;

            updateStatement?.Invoke(r.Data);

            return await MvvmCross.Mvx.Resolve<IGeneralDataService>().SaveDeviceInfo(r.Data);
        }

        public Task<Result> SaveCurrentDeviceInfo(DeviceInfo info)
        {
            return MvvmCross.Mvx.Resolve<IGeneralDataService>().SaveDeviceInfo(info);
        }

        public Task<Result> DeleteCurrentDeviceInfo()
        {
            return MvvmCross.Mvx.Resolve<IGeneralDataService>().DeleteCurrentDeviceInfo();
        }
    }
}
