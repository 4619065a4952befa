// Stand-in for the practice's mobile REST API: the JSON shapes the app's models read and send,
// the Result envelope and error codes, and the server-side fields (marked [Stored]) that are read
// from the data file or kept in memory but never sent.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MobileApi
{
    /// <summary>
    /// A property the server keeps but does not send; it can still be read from the data file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    sealed class StoredAttribute : Attribute
    {
    }

    class WireContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member.GetCustomAttribute<StoredAttribute>() != null)
            {
                property.ShouldSerialize = _ => false;
            }
            return property;
        }
    }

    /// <summary>
    /// The envelope every route answers with; Data is left out when there is none.
    /// </summary>
    class Result
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int ErrorCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public object Data { get; set; }

        public static Result Ok(object data = null) => new Result { Success = true, Data = data };

        public static Result Fail(string message, int errorCode = 0) => new Result { Message = message, ErrorCode = errorCode };
    }

    static class ErrorCodes
    {
        public const int RefreshTokenExpiredOrNotFound = 1001;
        public const int DeviceNotFound = 1003;
        public const int LoginFailed = 1004;
        public const int UserNotFound = 1005;
        public const int IncorrectActivationCode = 1006;
        public const int FailedToSaveDevice = 1007;
        public const int UsernamePasswordIncorrect = 1008;
        public const int FailedToAuthenticate = 1009;
        public const int NotAllowedToSaveDevice = 1010;
        public const int AppUsageDisabled = 1011;
        public const int DemoAccountNotConfigured = 1012;
    }

    /// <summary>
    /// A practice user. Kind is "password", "directory" (signs in through the sign-in service) or
    /// "demo"; only users with Calendar show in the calendar list.
    /// </summary>
    class User
    {
        public int PersonIID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Kind { get; set; }
        public bool Calendar { get; set; }
        public bool Blocked { get; set; }
    }

    class Calendar
    {
        public int PersonIID { get; set; }
        public string Name { get; set; }
        public bool IsCurrentUser { get; set; }
    }

    class Patient
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Initials { get; set; }
        public string Prefix { get; set; }
        public string Gender { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Diagnose { get; set; }
        public string Therapist { get; set; }
        public string Remarks { get; set; }
        public string Email { get; set; }
        public string Episode { get; set; }
        public string EpisodeId { get; set; }
        public DateTime BirthDate { get; set; }
        public string Salutation { get; set; }

        [Stored] public int TherapistIID { get; set; }
        [Stored] public bool Active { get; set; } = true;
        [Stored] public string PhotoData { get; set; }
        [Stored] public string PhotoFileName { get; set; }
        [Stored] public List<MediaFile> Media { get; set; } = new List<MediaFile>();
    }

    class PatientPhoto
    {
        public string Data { get; set; }
        public int Patient { get; set; }
        public string FileName { get; set; }
        public string Type { get; set; } = "Foto";
    }

    class TreatmentEpisode
    {
        public string EpisodeId { get; set; }
        public string Episode { get; set; }

        [Stored] public string PatientId { get; set; }
        [Stored] public bool Active { get; set; } = true;
    }

    /// <summary>
    /// In the data file an appointment names its calendar (PersonIID), patient and type by id and
    /// its start as a day offset from the server's start day plus a time of day.
    /// </summary>
    class Appointment
    {
        public string Id { get; set; }
        public Patient Patient { get; set; }
        public DateTime StartDate { get; set; }
        public string Description { get; set; }
        public int Length { get; set; }
        public string Type { get; set; }
        public string Color { get; set; }
        public string EpisodeId { get; set; }
        public string JournalId { get; set; }
        public AppointmentType AppointmentType { get; set; }

        [Stored] public int PersonIID { get; set; }
        [Stored] public string PatientId { get; set; }
        [Stored] public int TypeId { get; set; }
        [Stored] public int Day { get; set; }
        [Stored] public string Time { get; set; }
    }

    class AppointmentType
    {
        public int Id { get; set; }
        public int DefaultDuration { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Kind { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }
    }

    class Journal
    {
        public string Id { get; set; }
        public string EpisodeId { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }
        public string Value4 { get; set; }
        public string Extra { get; set; }

        [Stored] public string PatientId { get; set; }
        [Stored] public int Day { get; set; }
    }

    class TreatmentGoal
    {
        public string Id { get; set; }
        public string EpisodeId { get; set; }
        public string Target { get; set; }
        public int Level { get; set; }
        public string Realization { get; set; }
        public bool Done { get; set; }

        [Stored] public string PatientId { get; set; }
    }

    class Measurement
    {
        public string EpisodeId { get; set; }
        public DateTime Date { get; set; }
        public string Instrument { get; set; }
        public bool Done { get; set; }
        public List<string> Values { get; set; } = new List<string>();

        [Stored] public string PatientId { get; set; }
        [Stored] public int Day { get; set; }
    }

    class DorlavanTask
    {
        public string Id { get; set; }
        public DateTime Date { get; set; }
        public string PatientId { get; set; }
        public string PatientName { get; set; }
        public string Priority { get; set; }
        public string Type { get; set; }
        public string Assigned { get; set; }
        public string Description { get; set; }
        public bool Done { get; set; }

        [Stored] public int AssignedIID { get; set; }
        [Stored] public int Day { get; set; }
    }

    class SubCompany
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Discipline { get; set; }
    }

    class DeviceInfo
    {
        public string DeviceId { get; set; }
        public string DevicePushId { get; set; }
        public string DeviceName { get; set; }
        public int Platform { get; set; }
        public bool Notifications { get; set; }
        public bool AppointmentNotifications { get; set; }
        public int AppointmentNotificationsTime { get; set; }
    }

    class RestAuthData
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public bool device_activated { get; set; }
    }

    class RestActivationData
    {
        public int Pincode { get; set; }
    }

    class FileAnnouncement
    {
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public long Length { get; set; }
        public int? TreatmentEpisodeId { get; set; }
    }

    class AnnounceResult
    {
        public long ChunkSize { get; set; }
    }

    /// <summary>
    /// Sent as numbers, in the app's order.
    /// </summary>
    enum ReceivedFileStatus
    {
        Announced,
        PartiallyReceived,
        FullyReceived,
        Completed,
        Failed
    }

    class ReceivedFileStatusResult
    {
        public Guid FileId { get; set; }
        public ReceivedFileStatus Status { get; set; }
        public long ChunkSize { get; set; }
        public List<int> ReceivedChunkIndexes { get; set; } = new List<int>();
    }

    /// <summary>
    /// The fields read from the app's media item when it is posted to a patient's media.
    /// </summary>
    class MediaItem
    {
        public string MediaId { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public int MediaType { get; set; }
        public TreatmentEpisode Episode { get; set; }
    }

    /// <summary>
    /// An assembled upload kept under a patient.
    /// </summary>
    class MediaFile
    {
        public string MediaId { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public int MediaType { get; set; }
        public string EpisodeId { get; set; }
        public DateTime Date { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// The data file's shape.
    /// </summary>
    class SeedData
    {
        public int TokenLifetimeSeconds { get; set; } = 120;
        public int ChunkSize { get; set; } = 65536;
        public List<User> Users { get; set; } = new List<User>();
        public List<Patient> Patients { get; set; } = new List<Patient>();
        public List<TreatmentEpisode> Episodes { get; set; } = new List<TreatmentEpisode>();
        public List<AppointmentType> AppointmentTypes { get; set; } = new List<AppointmentType>();
        public List<Appointment> Appointments { get; set; } = new List<Appointment>();
        public List<Journal> Journals { get; set; } = new List<Journal>();
        public List<TreatmentGoal> Goals { get; set; } = new List<TreatmentGoal>();
        public List<Measurement> Measurements { get; set; } = new List<Measurement>();
        public List<DorlavanTask> Tasks { get; set; } = new List<DorlavanTask>();
        public List<SubCompany> SubCompanies { get; set; } = new List<SubCompany>();
    }
}
