/*
 * Wraps REST calls for device records, tasks, sub-companies and appointment types, most of them
 * through the base TryAsync wrapper. Appointment types are fetched in full, filtered to active
 * types of the allowed kinds, and held under a lock. The kind-specific lookup and the default-type
 * lookup build on that list, and each of their calls fetches it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
	public class GeneralDataService : BaseDataService, IGeneralDataService
	{
        /// <summary>
        /// Filled by the first successful sub-company lookup in GetAllowedAppointmentTypeKinds. A
        /// failed lookup leaves it null, so the next call tries again.
        /// </summary>
        List<SubCompany> _localSubCompanies;
        /// <summary>
        /// Guards _cachedAppointmentTypes, which the background fetch writes and the calling method
        /// then reads.
        /// </summary>
        object _cachedAppointmentTypesLock = new object();
        List<AppointmentType> _cachedAppointmentTypes;

        public GeneralDataService()
		{
		}

		public Task<Result<DeviceInfo>> GetDeviceInfo(string id)
		{
			return TryAsync<DeviceInfo>(() => RestService.GetDeviceInfo(id));
		}

		public Task<Result> UpdateDorlavanTask(DorlavanTask task)
		{
			return TryAsync(() => RestService.UpdateDorlavanTask(task.Id, task));
		}

		public Task<Result<List<DorlavanTask>>> GetDorlavanTasks()
		{
            return TryAsync<List<DorlavanTask>>(() => RestService.GetDorlavanTasks());
		}

		public Task<Result> SaveDeviceInfo(DeviceInfo info)
		{
			return TryAsync(() => RestService.SaveDeviceInfo(info.DeviceId, info));
		}

		public Task<Result> DeleteCurrentDeviceInfo()
		{
			return TryAsync(() => RestService.DeleteCurrentDeviceInfo());
		}

        public Task<Result<List<SubCompany>>> GetSubCompanies()
        {
            return TryAsync(() => RestService.GetSubCompanies());
        }

        public Task<Result<bool?>> UserIsAzureAdBtc(string username)
        {
            return TryAsync(() => RestService.UserIsAzureAdBtc(username));
        }

        public Task<Result<List<AppointmentTypeKind>>> GetAllowedAppointmentTypeKinds()
        {
            return Task.Run(async () => {
                if (_localSubCompanies == null)
                {
                    var result = await GetSubCompanies();
                    if (result.Success)
                        _localSubCompanies = result.Data;
                }
                // The same two fixed kinds are returned whatever the sub-company lookup gave.
                return Result<List<AppointmentTypeKind>>.SuccessResult(new List<AppointmentTypeKind>()
                {
                    new AppointmentTypeKind()
                    {
                        Id = AppointmentTypeKind.APPOINTMENT_TYPE_KIND_TREATMENT,
                        Name = "Behandeling"
                    },
                    new AppointmentTypeKind()
                    {
                        Id = AppointmentTypeKind.APPOINTMENT_TYPE_KIND_NOTE,
                        Name = "Notitie"
                    }
                });
            });
        }

        public async Task<Result<List<AppointmentType>>> GetAppointmentTypes()
		{
            await Task.Run(async () => {
                // This fetch calls RestService directly, not through TryAsync.
                var result = await RestService.GetAppointmentTypes();
                // If the allowed kinds are missing, an empty list is used, so every type is
                // filtered out.
                List<string> appTypeKinds = (await GetAllowedAppointmentTypeKinds().GetDataOnSuccess())?.Select(k => k.Id).ToList() ?? new List<string>();
                lock (_cachedAppointmentTypesLock)
                {
                    // Keeps only active types of an allowed kind. Example: an active treatment
                    // type, an inactive note type and an active type of another kind give a list
                    // holding the treatment type only. When no data comes back, the cache becomes
                    // null.
                    _cachedAppointmentTypes = result.GetDataOnSuccess()
                        ?.Where(t => appTypeKinds.Contains(t.Kind) && t.IsActive)
                        ?.ToList();
                }
            });
            // Reads the cache under the same lock; a null list after the fetch gives a failed
            // result.
            lock(_cachedAppointmentTypesLock)
            {
                if (_cachedAppointmentTypes != null)
                    return Result<List<AppointmentType>>.SuccessResult(_cachedAppointmentTypes);
            }
            return Result<List<AppointmentType>>.FailedResult();
        }

        public async Task<Result<List<AppointmentType>>> GetAppointmentTypes(string appointmentKindId)
        {
            var result = await GetAppointmentTypes().GetDataOnSuccess();
            // A null or empty full list fails with a message. A non-empty list with no type of the
            // requested kind succeeds with an empty list.
            if (result == null || result.Count == 0)
                return Result<List<AppointmentType>>.FailedResult("Er zijn geen afspraaktypes bekend.");

            var list = result.Where(t => t.Kind == appointmentKindId).ToList();
            return Result<List<AppointmentType>>.SuccessResult(list);
        }

		public async Task<Result<AppointmentType>> GetDefaultAppointmentType(string appointmentKindId)
		{
            var resultTypes = await GetAppointmentTypes(appointmentKindId);

            if (resultTypes.Success)
			{
				// Prefers a type marked default, otherwise takes the first one. An empty list
				// gives a successful result with null data.
				var appType = resultTypes.Data.FirstOrDefault(t => t.IsDefault);
                if (appType == null)
                    appType = resultTypes.Data.FirstOrDefault();
				return Result<AppointmentType>.SuccessResult(appType);
			}
			else
				return Result<AppointmentType>.FailedResult(resultTypes);
		}
	}
}
