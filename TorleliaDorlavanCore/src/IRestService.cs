/*
 * Declares the backend HTTP API as a Refit interface, from which Refit generates the client. Each
 * method maps to one verb and route: {name} placeholders are filled from parameters of the same
 * name, and [Body] parameters become the request body. Every call returns a Task of Result or
 * Result<T>. The file also defines the shared enums for media kinds and upload states, and the
 * numeric error codes in ResultErrorCodes.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public interface IRestService
    {
        /// <summary>
        /// This call is one of four, along with Authenticate, RefreshToken and UserIsAzureAdBtc,
        /// declared without the Bearer Authorization header.
        /// </summary>
        [Get("/api/test/ping")]
        Task<Result> TestPing();

        /// <summary>
        /// Authenticate and RefreshToken post to the same /api/token route with a URL-encoded form
        /// built from the dictionary's entries. Their declarations are otherwise identical, so the
        /// fields the caller puts in the dictionary are all that tells the two requests apart.
        /// </summary>
        [Post("/api/token")]
        Task<Result<RestAuthData>> Authenticate([Body(BodySerializationMethod.UrlEncoded)]Dictionary<string, object> data);

        [Post("/api/token")]
        Task<Result<RestAuthData>> RefreshToken([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data);

        /// <summary>
        /// Unlike the token calls, activation sends a serialized RestActivationData object rather
        /// than a form, and it carries the Bearer header.
        /// </summary>
        [Post("/api/validation")]
        [Headers("Authorization: Bearer")]
        Task<Result<RestAuthData>> ActivateUser([Body]RestActivationData data);

        [Get("/api/patients?active={active}&own={own}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Patient>>> GetPatients(bool active, bool own);

        [Get("/api/patients/{id}")]
        [Headers("Authorization: Bearer")]
        Task<Result<Patient>> GetPatientDetail(string id);

        [Get("/api/patients/{id}/episodes?includeInactive={includeInactive}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<TreatmentEpisode>>> GetPatientEpisodes(string id, bool includeInactive);

        [Get("/api/patients/{id}/photo")]
        [Headers("Authorization: Bearer")]
        Task<Result<PatientPhoto>> GetPatientPhoto(string id);

        [Put("/api/patients/{id}/photo")]
        [Headers("Authorization: Bearer")]
        Task<Result> UpdatePatientPhoto(string id, [Body] PatientPhoto photo);

        /// <summary>
        /// Path and query parts are filled by name: GetPatientAppointments("42", "7") requests
        /// /api/patients/42/appointments?episodeId=7. Goals, journals and measurements follow the
        /// same pattern.
        /// </summary>
        [Get("/api/patients/{id}/appointments?episodeId={episodeId}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Appointment>>> GetPatientAppointments(string id, string episodeId);

        /// <summary>
        /// The path id is passed separately from the Patient body, and nothing in the declaration
        /// ties the two together.
        /// </summary>
        [Put("/api/patients/{id}/remarks")]
        [Headers("Authorization: Bearer")]
        Task<Result> UpdatePatientRemarks(string id, [Body] Patient patient);

        [Get("/api/patients/{id}/goals?episodeId={episodeId}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<TreatmentGoal>>> GetPatientGoals(string id, string episodeId);

        /// <summary>
        /// goalId fills the path separately from the TreatmentGoal body.
        /// IPatientDataService.UpdatePatientGoal takes no goalId, so its implementer has to supply
        /// one; the journal and task updates work the same way.
        /// </summary>
        [Put("/api/patients/{id}/goals/{goalId}")]
        [Headers("Authorization: Bearer")]
        Task<Result> UpdatePatientGoal(string id, string goalId, [Body] TreatmentGoal goal);

        [Get("/api/patients/{id}/journals?episodeId={episodeId}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Journal>>> GetPatientJournals(string id, string episodeId);

        [Put("/api/patients/{id}/journals/{journalId}")]
        [Headers("Authorization: Bearer")]
        Task<Result> UpdatePatientJournal(string id, string journalId, [Body] Journal journal);

        [Post("/api/patients/{id}/media")]
        [Headers("Authorization: Bearer")]
        Task<Result> InsertPatientMedia(string id, [Body] MediaItemStorage mediaItem);

        [Get("/api/patients/{id}/measurements?episodeId={episodeId}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Measurement>>> GetPatientMeasurements(string id, string episodeId);

        [Get("/api/patients/{id}/tasks")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<DorlavanTask>>> GetPatientTasks(string id);

        /// <summary>
        /// Device records are written by PUT under the caller's id but deleted through the fixed
        /// /api/devices/current route, which takes no id.
        /// </summary>
        [Put("/api/devices/{id}")]
        [Headers("Authorization: Bearer")]
        Task<Result> SaveDeviceInfo(string id, [Body] DeviceInfo info);

        [Get("/api/devices/{id}")]
        [Headers("Authorization: Bearer")]
        Task<Result<DeviceInfo>> GetDeviceInfo(string id);

        [Delete("/api/devices/current")]
        [Headers("Authorization: Bearer")]
        Task<Result> DeleteCurrentDeviceInfo();

        [Get("/api/tasks")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<DorlavanTask>>> GetDorlavanTasks();

        [Put("/api/tasks/{id}")]
        [Headers("Authorization: Bearer")]
        Task<Result> UpdateDorlavanTask(string id, [Body] DorlavanTask task);

        [Get("/api/appointments/calendars")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Calendar>>> GetCalendars();

        [Get("/api/appointments/week/{year}/{month}/{day}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Appointment>>> GetWeekAppointments(int year, int month, int day);

        [Get("/api/appointments/month/{year}/{month}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Appointment>>> GetMonthAppointments(int year, int month);

        [Get("/api/appointments/day/{year}/{month}/{day}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Appointment>>> GetDayAppointments(int year, int month, int day);

        [Post("/api/appointments")]
        [Headers("Authorization: Bearer")]
        Task<Result> InsertAppointment([Body] Appointment appointment);

        /// <summary>
        /// Each /person/{personiid} overload repeats a route above with one extra trailing segment,
        /// so it differs from that route only by the added int argument.
        /// </summary>
        [Get("/api/appointments/week/{year}/{month}/{day}/person/{personiid}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Appointment>>> GetWeekAppointments(int year, int month, int day, int personiid);
        [Get("/api/appointments/month/{year}/{month}/person/{personiid}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Appointment>>> GetMonthAppointments(int year, int month, int personiid);
        [Get("/api/appointments/day/{year}/{month}/{day}/person/{personiid}")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<Appointment>>> GetDayAppointments(int year, int month, int day, int personiid);
        /// <summary>
        /// Refit matches personiid to the route by name, so it can come after the body argument.
        /// </summary>
        [Post("/api/appointments/person/{personiid}")]
        [Headers("Authorization: Bearer")]
        Task<Result> InsertAppointment([Body] Appointment appointment, int personiid);
        [Put("/api/appointments/{appointmentId}")]
        [Headers("Authorization: Bearer")]
        Task<Result> UpdateAppointment(string appointmentId, [Body] Appointment appointment);

        #region Chunk upload API

        /// <summary>
        /// The chunked upload addresses one file by patientId and mediaId across three calls. It
        /// announces the file with a FileAnnouncement, posts numbered chunks, then reads the
        /// received status, in the same order that MediaUploadStatus lists Announcing before
        /// Uploading.
        /// </summary>
        [Post("/api/patients/{patientId}/media/{mediaId}/announce")]
        [Headers("Authorization: Bearer")]
        Task<Result<AnnounceResult>> AnnounceMediaUpload(string patientId, string mediaId, [Body]FileAnnouncement announcement);

        /// <summary>
        /// The chunk is sent as a raw ByteArrayContent body, not a serialized object. For example,
        /// chunk 3 of media "m1" for patient "42" posts to /api/patients/42/media/m1/chunk/3.
        /// </summary>
        [Post("/api/patients/{patientId}/media/{mediaId}/chunk/{chunkId}")]
        [Headers("Authorization: Bearer")]
        Task<Result> UploadMedia(string patientId, string mediaId, int chunkId, [Body]ByteArrayContent chunk);

        [Get("/api/patients/{patientId}/media/{mediaId}/status")]
        [Headers("Authorization: Bearer")]
        Task<Result<ReceivedFileStatusResult>> GetMediaUploadStatus(string patientId, string mediaId);

        #endregion

        [Get("/api/appointments/types")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<AppointmentType>>> GetAppointmentTypes();

        [Get("/api/subcompanies")]
        [Headers("Authorization: Bearer")]
        Task<Result<List<SubCompany>>> GetSubCompanies();

        /// <summary>
        /// Since the route has no {username} placeholder, Refit appends it as a query parameter:
        /// /api/login/UserIsAzureAdBtc?username=value. No Bearer header is sent.
        /// </summary>
        [Get("/api/login/UserIsAzureAdBtc")]
        Task<Result<bool?>> UserIsAzureAdBtc(string username);
    }

    /// <summary>
    /// Unknown is the first member, so a default MediaType value of 0 reads as Unknown.
    /// </summary>
    public enum MediaType
    {
        Unknown,
        Audio,
        Photo,
        Video,
        File
    }

    /// <summary>
    /// Thirteen consecutive const codes run from 1000 to 1012. Because they are consts, their
    /// values are compiled into the code that uses them.
    /// </summary>
    public static class ResultErrorCodes
    {
        public const int ERROR_CODE_BASE_URL_MISSING = 1000;
        public const int ERROR_CODE_REFRESHTOKEN_EXPIRED_OR_NOT_FOUND = 1001;
        public const int ERROR_CODE_SENDING_ACTIVATION_CODE = 1002;
        public const int ERROR_CODE_DEVICE_NOT_FOUND = 1003;
        public const int ERROR_CODE_LOGIN_FAILED = 1004;
        public const int ERROR_CODE_USER_NOT_FOUND = 1005;
        public const int ERROR_CODE_INCORRECT_ACTIVATION_CODE = 1006;
        public const int ERROR_CODE_FAILED_TO_SAVE_DEVICE = 1007;
        public const int ERROR_CODE_USERNAME_PASSWORD_INCORRECT = 1008;
        public const int ERROR_CODE_FAILED_TO_AUTHENTICATE = 1009;
        public const int ERROR_CODE_NOT_ALLOWED_TO_SAVE_DEVICE = 1010;
        public const int ERROR_CODE_APP_USAGE_DISABLED = 1011;
        public const int ERROR_CODE_DEMO_ACCOUNT_NOT_CONFIGURED = 1012;
    }

    /// <summary>
    /// Idle through Uploaded take the values 0 to 4 in order, and Failed is pinned to 9. That
    /// leaves 5 to 8 unnamed, and a stored 9 reads back as Failed.
    /// </summary>
    public enum MediaUploadStatus
    {
        Idle,
        Announcing,
        Announced,
        Uploading,
        Uploaded,
        Failed = 9
    }

    /// <summary>
    /// These members are numbered 0 to 4 with Failed at 4, so they do not line up with
    /// MediaUploadStatus. Casting ReceivedFileStatus.Failed through its int would yield
    /// MediaUploadStatus.Uploaded.
    /// </summary>
    public enum ReceivedFileStatus
    {
        Announced,
        PartiallyReceived,
        FullyReceived,
        Completed,
        Failed
    }
}
