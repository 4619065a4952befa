/*
 * Covers data not tied to one patient: tasks, device records, appointment type kinds, appointment
 * types with an optional kind filter and default, sub-companies, and a username check. Every call
 * is asynchronous and reports through Result or Result<T>.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;
using Torlelia.Dorlavan.Core.Services.Interfaces;

namespace Torlelia.Dorlavan.Core
{
    public interface IGeneralDataService
    {
        Task<Result<List<DorlavanTask>>> GetDorlavanTasks();
        Task<Result> UpdateDorlavanTask(DorlavanTask task);
        Task<Result> SaveDeviceInfo(DeviceInfo info);
        Task<Result<DeviceInfo>> GetDeviceInfo(string id);
        Task<Result> DeleteCurrentDeviceInfo();
        Task<Result<List<AppointmentTypeKind>>> GetAllowedAppointmentTypeKinds();
        Task<Result<List<AppointmentType>>> GetAppointmentTypes();
        Task<Result<List<AppointmentType>>> GetAppointmentTypes(string appointmentKindId);
        Task<Result<AppointmentType>> GetDefaultAppointmentType(string appointmentKindId);
        Task<Result<List<SubCompany>>> GetSubCompanies();
        /// <summary>
        /// The nullable bool lets a successful result still carry no yes-or-no answer.
        /// </summary>
        Task<Result<bool?>> UserIsAzureAdBtc(string username);
    }
}
