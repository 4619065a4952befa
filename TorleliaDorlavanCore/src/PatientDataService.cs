/*
 * Forwards patient, episode, appointment, goal, journal, measurement, task and media upload
 * requests to RestService. Each call is wrapped by TryAsync, so callers get a Result rather than a
 * raw response. Most methods pass their arguments through unchanged, and two adjust the returned
 * data on success. The media methods cover announcing an upload, sending numbered chunks and
 * querying the received status.
 */
using MvvmCross;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Refit;

namespace Torlelia.Dorlavan.Core
{
    public class PatientDataService : BaseDataService, IPatientDataService
    {

        public Task<Result<List<Patient>>> GetPatients(bool active, bool own)
        {
            return TryAsync(() => RestService.GetPatients(active, own));
        }

        public Task<Result<Patient>> GetPatientDetail(string id)
        {
            // On success the requested id is written onto the returned patient, so Data.Id equals
            // the id asked for, whatever the response held.
            return TryAsync(() => RestService.GetPatientDetail(id), doSomethingOnSuccess:
                result => result.Data.Id = id);
        }

        public Task<Result<List<TreatmentEpisode>>> GetPatientEpisodes(string id, bool includeInactive = false)
        {
            return TryAsync(() => RestService.GetPatientEpisodes(id, includeInactive));
        }

        public Task<Result<PatientPhoto>> GetPatientPhoto(string id)
        {
            return TryAsync(() => RestService.GetPatientPhoto(id));
        }

        public Task<Result<List<Appointment>>> GetPatientAppointments(Patient patient, string episodeId)
        {
            // patient.Id is read inside the lambda handed to TryAsync, so a null patient fails
            // within that call rather than before it.
            return TryAsync(() => RestService.GetPatientAppointments(patient.Id, episodeId),
                doSomethingOnSuccess: result =>
                {
                    // Each returned appointment gets the same Patient instance that was passed in.
                    foreach (var appointment in result.Data)
                    {
                        appointment.Patient = patient;
                    }
                });
        }

        public Task<Result> UpdatePatientRemarks(Patient patient)
        {
            // patient?.Id sends a null id for a null patient instead of throwing here.
            return TryAsync(() => RestService.UpdatePatientRemarks(patient?.Id, patient));
        }

        public Task<Result<List<TreatmentGoal>>> GetPatientGoals(string id, string episodeId)
        {
            return TryAsync(() => RestService.GetPatientGoals(id, episodeId));
        }

        public Task<Result> UpdatePatientPhoto(string id, PatientPhoto photo)
        {
            return TryAsync(() => RestService.UpdatePatientPhoto(id, photo));
        }
        
        public Task<Result> UpdatePatientGoal(string id, TreatmentGoal goal)
        {
            // A null goal gives a null goal id through goal?.Id.
            return TryAsync(() => RestService.UpdatePatientGoal(id, goal?.Id, goal));
        }

        public Task<Result<List<Journal>>> GetPatientJournals(string id, string episodeId)
        {
            return TryAsync(() => RestService.GetPatientJournals(id, episodeId));
        }

        public Task<Result> UpdatePatientJournal(string id, Journal journal)
        {
            return TryAsync(() => RestService.UpdatePatientJournal(id, journal?.Id, journal));
        }

        public Task<Result<List<Measurement>>> GetPatientMeasurements(string id, string episodeId)
        {
            return TryAsync(() => RestService.GetPatientMeasurements(id, episodeId));
        }

        public Task<Result<List<DorlavanTask>>> GetPatientTasks(string id)
        {
            return TryAsync(() => RestService.GetPatientTasks(id));
        }
        public Task<Result<AnnounceResult>> AnnounceMediaUpload(string patientId, string mediaId, FileAnnouncement announcement)
        {
            return TryAsync(() => RestService.AnnounceMediaUpload(patientId, mediaId, announcement));
        }

        public Task<Result> UploadMedia(string patientId, string mediaId, int chunkId, byte[] chunk)
        {
            // The chunk bytes are wrapped in ByteArrayContent for the request body. chunkId
            // numbers the piece within the upload named by patientId and mediaId.
            return TryAsync(() => RestService.UploadMedia(patientId, mediaId, chunkId, new ByteArrayContent(chunk)));
        }

        public Task<Result<ReceivedFileStatusResult>> GetMediaUploadStatus(string patientId, string mediaId)
        {
            // Reports what the server holds for the upload identified by patientId and mediaId.
            return TryAsync(() => RestService.GetMediaUploadStatus(patientId, mediaId));
        }

    }

}
