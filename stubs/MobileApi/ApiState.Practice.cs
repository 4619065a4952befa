// Stand-in for the practice's mobile REST API: the practice side of the in-memory state: patients
// and their episodes, photo, goals, journals, measurements and tasks, the calendars and
// appointments, appointment types, subcompanies, and chunked media uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MobileApi
{
    partial class ApiState
    {
        class Upload
        {
            public string PatientId;
            public FileAnnouncement Announcement;
            public long ChunkSize;
            public Dictionary<int, byte[]> Chunks = new Dictionary<int, byte[]>();
            public MediaFile File;

            public int ChunkCount => (int)((Announcement.Length + ChunkSize - 1) / ChunkSize);
        }

        readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();

        Patient FindPatient(string id) => _data.Patients.FirstOrDefault(p => p.Id == id);

        static Result NoPatient() => Result.Fail("Patiënt niet gevonden.");

        Result WithPatient(string id, Func<Patient, Result> action)
        {
            var patient = FindPatient(id);
            return patient == null ? NoPatient() : action(patient);
        }

        /// <summary>
        /// An empty episode id asks for every episode.
        /// </summary>
        static bool InEpisode(string itemEpisodeId, string episodeId) => string.IsNullOrEmpty(episodeId) || itemEpisodeId == episodeId;

        static string NextId(IEnumerable<string> ids) =>
            (ids.Select(i => int.TryParse(i, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();

        static void SetType(Appointment appointment, AppointmentType type)
        {
            appointment.AppointmentType = type;
            appointment.TypeId = type?.Id ?? 0;
            appointment.Type = type?.Name;
            appointment.Color = type?.Color;
        }

        /// <summary>
        /// own limits the list to the signed-in therapist's patients, active to active ones.
        /// </summary>
        public Result Patients(Session session, bool active, bool own) =>
            Result.Ok(_data.Patients
                .Where(p => (!active || p.Active) && (!own || p.TherapistIID == session.User.PersonIID))
                .OrderBy(p => p.LastName).ThenBy(p => p.FirstName).ToList());

        public Result PatientDetail(string id) => WithPatient(id, patient => Result.Ok(patient));

        public Result Episodes(string id, bool includeInactive) =>
            WithPatient(id, _ => Result.Ok(_data.Episodes.Where(e => e.PatientId == id && (includeInactive || e.Active)).ToList()));

        public Result Photo(string id) => WithPatient(id, patient =>
            Result.Ok(new PatientPhoto { Data = patient.PhotoData, Patient = int.TryParse(id, out var number) ? number : 0, FileName = patient.PhotoFileName }));

        public Result SavePhoto(string id, PatientPhoto photo) => WithPatient(id, patient =>
        {
            try
            {
                if (string.IsNullOrEmpty(photo?.Data) || Convert.FromBase64String(photo.Data).Length == 0)
                {
                    return Result.Fail("Geen foto ontvangen.");
                }
            }
            catch (FormatException)
            {
                return Result.Fail("De foto is geen geldige Base64-tekst.");
            }
            patient.PhotoData = photo.Data;
            patient.PhotoFileName = photo.FileName;
            return Result.Ok();
        });

        public Result PatientAppointments(string id, string episodeId) =>
            WithPatient(id, _ => Result.Ok(_data.Appointments
                .Where(a => a.PatientId == id && InEpisode(a.EpisodeId, episodeId)).OrderBy(a => a.StartDate).ToList()));

        public Result SaveRemarks(string id, Patient body) => WithPatient(id, patient =>
        {
            patient.Remarks = body?.Remarks;
            return Result.Ok();
        });

        public Result Goals(string id, string episodeId) =>
            WithPatient(id, _ => Result.Ok(_data.Goals
                .Where(g => g.PatientId == id && InEpisode(g.EpisodeId, episodeId)).OrderBy(g => g.Level).ToList()));

        public Result SaveGoal(string id, string goalId, TreatmentGoal body)
        {
            var goal = _data.Goals.FirstOrDefault(g => g.Id == goalId && g.PatientId == id);
            if (goal == null || body == null)
            {
                return Result.Fail("Doel niet gevonden.");
            }
            goal.Done = body.Done;
            goal.Realization = body.Realization ?? goal.Realization;
            return Result.Ok();
        }

        public Result Journals(string id, string episodeId) =>
            WithPatient(id, _ => Result.Ok(_data.Journals
                .Where(j => j.PatientId == id && InEpisode(j.EpisodeId, episodeId)).OrderBy(j => j.Date).ToList()));

        /// <summary>
        /// The journal is found by its own id alone: the app sends the journal's id where the route
        /// names the patient.
        /// </summary>
        public Result SaveJournal(string journalId, Journal body)
        {
            var journal = _data.Journals.FirstOrDefault(j => j.Id == journalId);
            if (journal == null || body == null)
            {
                return Result.Fail("Behandeljournaal niet gevonden.");
            }
            journal.Description = body.Description;
            journal.Value1 = body.Value1;
            journal.Value2 = body.Value2;
            journal.Value3 = body.Value3;
            journal.Value4 = body.Value4;
            journal.Extra = body.Extra;
            return Result.Ok();
        }

        public Result Measurements(string id, string episodeId) =>
            WithPatient(id, _ => Result.Ok(_data.Measurements
                .Where(m => m.PatientId == id && InEpisode(m.EpisodeId, episodeId)).OrderBy(m => m.Date).ToList()));

        /// <summary>
        /// Task lists hold open tasks only; a task marked done leaves them.
        /// </summary>
        public Result PatientTasks(string id) =>
            WithPatient(id, _ => Result.Ok(_data.Tasks.Where(t => t.PatientId == id && !t.Done).OrderBy(t => t.Date).ToList()));

        public Result Tasks(Session session) =>
            Result.Ok(_data.Tasks.Where(t => t.AssignedIID == session.User.PersonIID && !t.Done).OrderBy(t => t.Date).ToList());

        public Result SaveTask(string id, DorlavanTask body)
        {
            var task = _data.Tasks.FirstOrDefault(t => t.Id == id);
            if (task == null || body == null)
            {
                return Result.Fail("Taak niet gevonden.");
            }
            task.Done = body.Done;
            return Result.Ok();
        }

        public Result Calendars(Session session) =>
            Result.Ok(_data.Users.Where(u => u.Calendar)
                .Select(u => new Calendar { PersonIID = u.PersonIID, Name = u.Name, IsCurrentUser = u == session.User }).ToList());

        bool IsCalendar(int personIID) => FindPerson(personIID)?.Calendar == true;

        /// <summary>
        /// Appointments of one calendar (the signed-in user's without personIID) in the day, the
        /// week from Monday, or the month that holds the date.
        /// </summary>
        public Result Appointments(Session session, int? personIID, string span, int year, int month, int day)
        {
            DateTime date;
            try
            {
                date = new DateTime(year, month, day);
            }
            catch (ArgumentOutOfRangeException)
            {
                return Result.Fail("Ongeldige datum.");
            }
            if (personIID.HasValue && !IsCalendar(personIID.Value))
            {
                return Result.Fail("Agenda niet gevonden.");
            }
            var person = personIID ?? session.User.PersonIID;
            var from = span == "week" ? date.AddDays(-(((int)date.DayOfWeek + 6) % 7)) : date;
            var to = span == "week" ? from.AddDays(7) : span == "month" ? from.AddMonths(1) : from.AddDays(1);
            return Result.Ok(_data.Appointments
                .Where(a => a.PersonIID == person && a.StartDate >= from && a.StartDate < to).OrderBy(a => a.StartDate).ToList());
        }

        /// <summary>
        /// Adds an appointment to the signed-in user's calendar or to personIID's. A treatment needs
        /// a patient and gets an empty journal for its date; a note needs its text.
        /// </summary>
        public Result InsertAppointment(Session session, Appointment body, int? personIID)
        {
            if (body == null)
            {
                return Result.Fail("Ongeldige afspraak.");
            }
            if (personIID.HasValue && !IsCalendar(personIID.Value))
            {
                return Result.Fail("Agenda niet gevonden.");
            }
            var type = _data.AppointmentTypes.FirstOrDefault(t => t.Id == body.AppointmentType?.Id && t.IsActive);
            if (type == null)
            {
                return Result.Fail("Onbekend afspraaktype.");
            }
            var patient = FindPatient(body.Patient?.Id);
            if (body.Patient?.Id != null && patient == null)
            {
                return NoPatient();
            }
            if (type.Kind == "treatment" && patient == null)
            {
                return Result.Fail("Er is nog geen patiënt geselecteerd.");
            }
            var error = CheckTimes(body, type);
            if (error != null)
            {
                return error;
            }
            var episodeId = patient == null ? null : string.IsNullOrEmpty(body.EpisodeId) ? patient.EpisodeId : body.EpisodeId;
            if (episodeId != null && !_data.Episodes.Any(e => e.EpisodeId == episodeId && e.PatientId == patient.Id))
            {
                return Result.Fail("Episode niet gevonden.");
            }

            var appointment = new Appointment
            {
                Id = NextId(_data.Appointments.Select(a => a.Id)),
                PersonIID = personIID ?? session.User.PersonIID,
                Patient = patient,
                PatientId = patient?.Id,
                StartDate = body.StartDate,
                Length = body.Length,
                Description = body.Description,
                EpisodeId = episodeId
            };
            SetType(appointment, type);
            if (type.Kind == "treatment")
            {
                var journal = new Journal
                {
                    Id = NextId(_data.Journals.Select(j => j.Id)),
                    PatientId = patient.Id,
                    EpisodeId = episodeId,
                    Date = body.StartDate,
                    Description = type.Name
                };
                _data.Journals.Add(journal);
                appointment.JournalId = journal.Id;
            }
            _data.Appointments.Add(appointment);
            return Result.Ok(appointment);
        }

        /// <summary>
        /// Changes the time, length and text; the appointment's journal moves along with it.
        /// </summary>
        public Result UpdateAppointment(string id, Appointment body)
        {
            var appointment = _data.Appointments.FirstOrDefault(a => a.Id == id);
            if (appointment == null || body == null)
            {
                return Result.Fail("Afspraak niet gevonden.");
            }
            var error = CheckTimes(body, appointment.AppointmentType);
            if (error != null)
            {
                return error;
            }
            appointment.StartDate = body.StartDate;
            appointment.Length = body.Length;
            appointment.Description = body.Description;
            var journal = _data.Journals.FirstOrDefault(j => j.Id == appointment.JournalId);
            if (journal != null)
            {
                journal.Date = body.StartDate;
            }
            return Result.Ok(appointment);
        }

        static Result CheckTimes(Appointment body, AppointmentType type)
        {
            if (body.StartDate == DateTime.MinValue || body.Length <= 0)
            {
                return Result.Fail("De start en eindtijd mag niet gelijk zijn.");
            }
            if (type?.Kind == "note" && string.IsNullOrWhiteSpace(body.Description))
            {
                return Result.Fail("Er is nog geen notitie ingevuld.");
            }
            return null;
        }

        public Result AppointmentTypes() => Result.Ok(_data.AppointmentTypes);

        public Result SubCompanies() => Result.Ok(_data.SubCompanies);

        Upload FindUpload(string patientId, string mediaId) =>
            _uploads.TryGetValue(mediaId ?? "", out var upload) && upload.PatientId == patientId ? upload : null;

        /// <summary>
        /// Announces a file under a new media id and answers the chunk size to send it in.
        /// </summary>
        public Result Announce(string patientId, string mediaId, FileAnnouncement announcement)
        {
            if (FindPatient(patientId) == null)
            {
                return NoPatient();
            }
            if (!Guid.TryParse(mediaId, out _))
            {
                return Result.Fail("Ongeldig media-id.");
            }
            if (announcement == null || string.IsNullOrWhiteSpace(announcement.FileName) || announcement.Length < 0)
            {
                return Result.Fail("Ongeldige aanmelding.");
            }
            var episodeId = announcement.TreatmentEpisodeId?.ToString();
            if (episodeId != null && !_data.Episodes.Any(e => e.PatientId == patientId && e.EpisodeId == episodeId))
            {
                return Result.Fail("Episode niet gevonden.");
            }
            if (_uploads.TryGetValue(mediaId, out var upload))
            {
                return upload.PatientId == patientId ? Result.Ok(new AnnounceResult { ChunkSize = upload.ChunkSize }) : Result.Fail("Media-id is al in gebruik.");
            }
            upload = new Upload { PatientId = patientId, Announcement = announcement, ChunkSize = _data.ChunkSize };
            _uploads[mediaId] = upload;
            TryAssemble(mediaId, upload);
            return Result.Ok(new AnnounceResult { ChunkSize = upload.ChunkSize });
        }

        /// <summary>
        /// Stores chunk index; every chunk but the last must be exactly the chunk size.
        /// </summary>
        public Result Chunk(string patientId, string mediaId, int index, byte[] bytes)
        {
            var upload = FindUpload(patientId, mediaId);
            if (upload == null)
            {
                return Result.Fail("Upload niet gevonden.");
            }
            if (upload.File != null)
            {
                return Result.Fail("Upload is al afgerond.");
            }
            if (index < 0 || index >= upload.ChunkCount)
            {
                return Result.Fail("Ongeldig chunknummer.");
            }
            var expected = Math.Min(upload.ChunkSize, upload.Announcement.Length - index * upload.ChunkSize);
            if (bytes.Length != expected)
            {
                return Result.Fail($"Chunk {index} moet {expected} bytes zijn, niet {bytes.Length}.");
            }
            upload.Chunks[index] = bytes;
            TryAssemble(mediaId, upload);
            return Result.Ok();
        }

        /// <summary>
        /// Once every chunk of the announced length is in (fully received), joins them and keeps the
        /// file under the patient's media (completed).
        /// </summary>
        void TryAssemble(string mediaId, Upload upload)
        {
            if (upload.Chunks.Count < upload.ChunkCount)
            {
                return;
            }
            using var stream = new MemoryStream();
            foreach (var chunk in upload.Chunks.OrderBy(c => c.Key))
            {
                stream.Write(chunk.Value, 0, chunk.Value.Length);
            }
            upload.File = new MediaFile
            {
                MediaId = mediaId,
                FileName = upload.Announcement.FileName,
                MimeType = upload.Announcement.MimeType,
                EpisodeId = upload.Announcement.TreatmentEpisodeId?.ToString(),
                Date = DateTime.Now,
                Data = stream.ToArray()
            };
            upload.Chunks.Clear();
            FindPatient(upload.PatientId).Media.Add(upload.File);
        }

        public Result UploadStatus(string patientId, string mediaId)
        {
            var upload = FindUpload(patientId, mediaId);
            if (upload == null)
            {
                return Result.Fail("Upload niet gevonden.");
            }
            var received = upload.File != null ? Enumerable.Range(0, upload.ChunkCount).ToList() : upload.Chunks.Keys.OrderBy(k => k).ToList();
            var status = upload.File != null ? ReceivedFileStatus.Completed
                : received.Count == 0 ? ReceivedFileStatus.Announced
                : received.Count < upload.ChunkCount ? ReceivedFileStatus.PartiallyReceived
                : ReceivedFileStatus.FullyReceived;
            return Result.Ok(new ReceivedFileStatusResult { FileId = Guid.Parse(mediaId), Status = status, ChunkSize = upload.ChunkSize, ReceivedChunkIndexes = received });
        }

        /// <summary>
        /// POST /api/patients/{id}/media: files the app's media item (name, kind, episode) with the
        /// completed upload of the same media id.
        /// </summary>
        public Result InsertMedia(string patientId, MediaItem item)
        {
            var upload = FindUpload(patientId, item?.MediaId);
            if (upload == null)
            {
                return Result.Fail("Media niet gevonden.");
            }
            if (upload.File == null)
            {
                return Result.Fail("De upload is nog niet compleet.");
            }
            if (!string.IsNullOrEmpty(item.FileName))
            {
                upload.File.FileName = item.FileName + item.Extension;
            }
            upload.File.MediaType = item.MediaType;
            upload.File.EpisodeId = item.Episode?.EpisodeId ?? upload.File.EpisodeId;
            return Result.Ok();
        }

        public byte[] UploadedFile(string patientId, string fileName) =>
            FindPatient(patientId)?.Media.LastOrDefault(m => m.FileName == fileName)?.Data;
    }
}
