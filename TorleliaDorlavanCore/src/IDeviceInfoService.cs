/*
 * Describes this device's own record, keyed by DeviceId: get, save, delete, or update it through a
 * caller-supplied action, each reported asynchronously as a Result.
 */
using System;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;
using Torlelia.Dorlavan.Core.Services.Interfaces;

namespace Torlelia.Dorlavan.Core
{
    public interface IDeviceInfoService
    {
        string DeviceId { get; }
        Task<Result<DeviceInfo>> GetCurrentDeviceInfo();
        Task<Result> SaveCurrentDeviceInfo(DeviceInfo info);
        Task<Result> DeleteCurrentDeviceInfo();
        Task<Result> UpdateCurrentDeviceInfo(Action<DeviceInfo> updateStatement);
    }
}
