/*
 * Patient calls: list patients by active and own flags, read details and episode-scoped data,
 * write photo, remarks, goals and journals, and run chunked media upload. Each method has a
 * same-named IRestService counterpart.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public interface IPatientDataService
    {
        Task<Result<List<Patient>>> GetPatients(bool active, bool own);
        Task<Result<Patient>> GetPatientDetail(string id);
        Task<Result<List<TreatmentEpisode>>> GetPatientEpisodes(string id, bool includeInactive = false);
        Task<Result<PatientPhoto>> GetPatientPhoto(string id);
        Task<Result> UpdatePatientPhoto(string id, PatientPhoto photo);
        /// <summary>
        /// Takes the whole Patient rather than an id, unlike IRestService.GetPatientAppointments,
        /// whose route needs the id string.
        /// </summary>
        Task<Result<List<Appointment>>> GetPatientAppointments(Patient patient, string episodeId);
        Task<Result> UpdatePatientRemarks(Patient patient);
        Task<Result<List<TreatmentGoal>>> GetPatientGoals(string id, string episodeId);
        Task<Result> UpdatePatientGoal(string id, TreatmentGoal goal);
        Task<Result<List<Journal>>> GetPatientJournals(string id, string episodeId);
        Task<Result> UpdatePatientJournal(string id, Journal journal);
        Task<Result<List<Measurement>>> GetPatientMeasurements(string id, string episodeId);
        Task<Result<List<DorlavanTask>>> GetPatientTasks(string id);
        Task<Result<AnnounceResult>> AnnounceMediaUpload(string patientId, string mediaId, FileAnnouncement announcement);
        /// <summary>
        /// The chunk is a plain byte array here, but IRestService.UploadMedia takes a
        /// ByteArrayContent, so the bytes must be wrapped before sending.
        /// </summary>
        Task<Result> UploadMedia(string patientId, string mediaId, int chunkId, byte[] chunk);
        Task<Result<ReceivedFileStatusResult>> GetMediaUploadStatus(string patientId, string mediaId);
    }
}
