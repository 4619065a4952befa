// Stand-in for the practice's mobile REST API: the in-memory state seeded from the data file, and
// its sign-in side: token grants, bearer checks, device activation codes and device records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MobileApi
{
    /// <summary>
    /// All state of one running server. Callers hold Sync while they call any member.
    /// </summary>
    partial class ApiState
    {
        class Device
        {
            public User Owner;
            public bool Activated;
            public int? Code;
            public DeviceInfo Info;
        }

        public class Session
        {
            public User User;
            public string DeviceId;
            public string RefreshToken;
        }

        class AccessToken
        {
            public Session Session;
            public DateTime Expires;
        }

        public readonly object Sync = new object();

        /// <summary>How many refresh-token grants were asked for.</summary>
        public int RefreshGrants;

        readonly SeedData _data;
        readonly DateTime _today = DateTime.Today;
        readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, AccessToken> _accessTokens = new Dictionary<string, AccessToken>();

        public ApiState(string dataFile)
        {
            _data = JsonConvert.DeserializeObject<SeedData>(File.ReadAllText(dataFile), MobileApiHost.ReadSettings);

            foreach (var patient in _data.Patients)
            {
                patient.Therapist = FindPerson(patient.TherapistIID)?.Name;
                var episodes = _data.Episodes.Where(e => e.PatientId == patient.Id).ToList();
                var current = episodes.FirstOrDefault(e => e.Active) ?? episodes.LastOrDefault();
                patient.EpisodeId = current?.EpisodeId;
                patient.Episode = current?.Episode;
            }
            foreach (var journal in _data.Journals)
            {
                journal.Date = _today.AddDays(journal.Day);
            }
            // A journal made for an appointment is dated at the appointment's start.
            foreach (var appointment in _data.Appointments)
            {
                appointment.StartDate = _today.AddDays(appointment.Day).Add(TimeSpan.Parse(appointment.Time ?? "09:00"));
                appointment.Patient = FindPatient(appointment.PatientId);
                SetType(appointment, _data.AppointmentTypes.FirstOrDefault(t => t.Id == appointment.TypeId));
                var journal = _data.Journals.FirstOrDefault(j => j.Id == appointment.JournalId);
                if (journal != null)
                {
                    journal.Date = appointment.StartDate;
                }
            }
            foreach (var measurement in _data.Measurements)
            {
                measurement.Date = _today.AddDays(measurement.Day);
            }
            foreach (var task in _data.Tasks)
            {
                task.Date = _today.AddDays(task.Day);
                task.Assigned = FindPerson(task.AssignedIID)?.Name;
                task.PatientName = DisplayName(FindPatient(task.PatientId));
            }
        }

        User FindPerson(int personIID) => _data.Users.FirstOrDefault(u => u.PersonIID == personIID);

        User FindUser(string username, string kind) =>
            _data.Users.FirstOrDefault(u => u.Kind == kind && string.Equals(u.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));

        static string DisplayName(Patient patient) =>
            patient == null ? null : string.Join(", ", new[] { patient.LastName, patient.Prefix, patient.FirstName }.Where(s => !string.IsNullOrEmpty(s)));

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        /// <summary>
        /// The session of a bearer header, or null with the status to answer: 401 for a missing,
        /// unknown or expired token, 403 for a blocked user or, where the route needs it, a device
        /// that is not activated.
        /// </summary>
        public Session Authenticate(string authorization, bool needsActivatedDevice, out int status)
        {
            status = 401;
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var token = authorization.Substring(7).Trim();
            if (!_accessTokens.TryGetValue(token, out var access))
            {
                return null;
            }
            if (access.Expires <= DateTime.UtcNow)
            {
                _accessTokens.Remove(token);
                return null;
            }
            status = 403;
            if (access.Session.User.Blocked || (needsActivatedDevice && !DeviceActivated(access.Session)))
            {
                return null;
            }
            status = 200;
            return access.Session;
        }

        bool DeviceActivated(Session session) =>
            _devices.TryGetValue(session.DeviceId, out var device) && device.Owner == session.User && device.Activated;

        /// <summary>
        /// POST /api/token. Returns the HTTP status with the envelope: failed grants answer 200 with
        /// an error code, a blocked user 403.
        /// </summary>
        public (int Status, Result Result) Token(Func<string, string> form)
        {
            User user;
            switch (form("grant_type"))
            {
                case "password":
                    user = FindUser(form("username"), "password");
                    if (user == null && FindUser(form("username"), "directory") == null)
                    {
                        return (200, Result.Fail("Gebruiker niet gevonden.", ErrorCodes.UserNotFound));
                    }
                    if (user == null || user.Password != form("password"))
                    {
                        return (200, Result.Fail("Gebruikersnaam of wachtwoord is onjuist.", ErrorCodes.UsernamePasswordIncorrect));
                    }
                    break;
                case "demo":
                    user = _data.Users.FirstOrDefault(u => u.Kind == "demo");
                    if (user == null)
                    {
                        return (200, Result.Fail("Het demo account is niet beschikbaar.", ErrorCodes.DemoAccountNotConfigured));
                    }
                    break;
                case "b2c_id_token":
                    user = FindUser(ReadIdToken(form("b2c_id_token")), "directory");
                    if (user == null)
                    {
                        return (200, Result.Fail("Aanmelden is niet gelukt.", ErrorCodes.FailedToAuthenticate));
                    }
                    break;
                case "refresh_token":
                    RefreshGrants++;
                    if (!_sessions.TryGetValue(form("refresh_token") ?? "", out var session))
                    {
                        return (200, Result.Fail("Sessie verlopen, log opnieuw in.", ErrorCodes.RefreshTokenExpiredOrNotFound));
                    }
                    if (session.User.Blocked)
                    {
                        return (403, Result.Fail("Het gebruik van de app is uitgeschakeld.", ErrorCodes.AppUsageDisabled));
                    }
                    return (200, Result.Ok(Issue(session)));
                default:
                    return (200, Result.Fail("Onbekende grant_type.", ErrorCodes.FailedToAuthenticate));
            }

            if (user.Blocked)
            {
                return (403, Result.Fail("Het gebruik van de app is uitgeschakeld.", ErrorCodes.AppUsageDisabled));
            }
            var deviceId = form("device_id");
            if (string.IsNullOrEmpty(deviceId))
            {
                return (200, Result.Fail("Geen toestel opgegeven.", ErrorCodes.LoginFailed));
            }

            RegisterDevice(deviceId, user);
            var newSession = new Session { User = user, DeviceId = deviceId, RefreshToken = NewToken() };
            _sessions[newSession.RefreshToken] = newSession;
            return (200, Result.Ok(Issue(newSession)));
        }

        RestAuthData Issue(Session session)
        {
            var token = NewToken();
            _accessTokens[token] = new AccessToken { Session = session, Expires = DateTime.UtcNow.AddSeconds(_data.TokenLifetimeSeconds) };
            return new RestAuthData { access_token = token, refresh_token = session.RefreshToken, device_activated = DeviceActivated(session) };
        }

        /// <summary>
        /// The username in an id token of the sign-in stand-in: an unsigned
        /// base64url(header).base64url(payload). whose payload names its issuer.
        /// </summary>
        static string ReadIdToken(string idToken)
        {
            var parts = (idToken ?? "").Split('.');
            if (parts.Length != 3 || parts[2].Length != 0)
            {
                return null;
            }
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                return (string)claims["iss"] == "sign-in-stand-in" ? (string)claims["preferred_username"] : null;
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// A sign-in from a device that is new or was another user's starts over: earlier sessions
        /// on it end, and unless the account is the demo account the device needs the activation
        /// code, which is printed here as the code the user would receive.
        /// </summary>
        void RegisterDevice(string deviceId, User user)
        {
            EndSessions(deviceId);
            if (!_devices.TryGetValue(deviceId, out var device) || device.Owner != user)
            {
                device = new Device
                {
                    Owner = user,
                    Activated = user.Kind == "demo",
                    Info = new DeviceInfo { DeviceId = deviceId, AppointmentNotificationsTime = 10 }
                };
                _devices[deviceId] = device;
            }
            if (!device.Activated)
            {
                device.Code = RandomNumberGenerator.GetInt32(100000, 1000000);
                Console.WriteLine($"Activation code for {user.Username} (device {deviceId}): {device.Code}");
            }
        }

        void EndSessions(string deviceId)
        {
            foreach (var key in _sessions.Where(s => s.Value.DeviceId == deviceId).Select(s => s.Key).ToList())
            {
                _sessions.Remove(key);
            }
            foreach (var key in _accessTokens.Where(a => a.Value.Session.DeviceId == deviceId).Select(a => a.Key).ToList())
            {
                _accessTokens.Remove(key);
            }
        }

        /// <summary>
        /// POST /api/validation: the code made for the session's device activates it.
        /// </summary>
        public Result Activate(Session session, RestActivationData data)
        {
            if (!_devices.TryGetValue(session.DeviceId, out var device) || device.Owner != session.User)
            {
                return Result.Fail("Toestel niet gevonden.", ErrorCodes.DeviceNotFound);
            }
            if (!device.Activated)
            {
                if (data == null || device.Code != data.Pincode)
                {
                    return Result.Fail("Activatie code niet (langer) geldig.", ErrorCodes.IncorrectActivationCode);
                }
                device.Activated = true;
                device.Code = null;
            }
            return Result.Ok(Issue(session));
        }

        public Result GetDevice(Session session, string id)
        {
            if (id == null || !_devices.TryGetValue(id, out var device) || device.Owner != session.User)
            {
                return Result.Fail("Toestel niet gevonden.", ErrorCodes.DeviceNotFound);
            }
            return Result.Ok(device.Info);
        }

        /// <summary>
        /// PUT /api/devices/{id}: updates the user's own device record, or adds one for a new id.
        /// </summary>
        public Result SaveDevice(Session session, string id, DeviceInfo info)
        {
            if (info == null || string.IsNullOrEmpty(id))
            {
                return Result.Fail("Toestel kon niet worden opgeslagen.", ErrorCodes.FailedToSaveDevice);
            }
            if (!_devices.TryGetValue(id, out var device))
            {
                device = new Device { Owner = session.User };
                _devices[id] = device;
            }
            else if (device.Owner != session.User)
            {
                return Result.Fail("Dit toestel hoort bij een andere gebruiker.", ErrorCodes.NotAllowedToSaveDevice);
            }
            info.DeviceId = id;
            device.Info = info;
            return Result.Ok();
        }

        /// <summary>
        /// DELETE /api/devices/current: forgets the session's device and ends every session on it.
        /// </summary>
        public Result DeleteCurrentDevice(Session session)
        {
            _devices.Remove(session.DeviceId);
            EndSessions(session.DeviceId);
            return Result.Ok();
        }

        public Result IsDirectoryUser(string username)
        {
            if (FindUser(username, "directory") != null)
            {
                return Result.Ok(true);
            }
            return Result.Ok(FindUser(username, "password") != null ? (bool?)false : null);
        }

        public int? ActivationCode(string deviceId) => _devices.TryGetValue(deviceId ?? "", out var device) ? device.Code : null;

        public bool SetBlocked(string username, bool blocked)
        {
            var user = _data.Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
            if (user != null)
            {
                user.Blocked = blocked;
            }
            return user != null;
        }
    }
}
