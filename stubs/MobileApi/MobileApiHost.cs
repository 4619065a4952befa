// Stand-in for the practice's mobile REST API: starts the server on a 127.0.0.1 address, maps
// every route the app's IRestService calls onto the in-memory state, and writes the JSON the way
// the app reads it. Run it with `--urls http://127.0.0.1:5080` (and `--data FILE`), or start it
// in a test with MobileApiHost.Start.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MobileApi
{
    public sealed class MobileApiHost : IAsyncDisposable, IDisposable
    {
        public const string DataFileName = "mobileapi-data.json";

        const string DateFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";

        internal static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateFormatString = DateFormat };

        static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
        {
            DateFormatString = DateFormat,
            ContractResolver = new WireContractResolver()
        };

        readonly WebApplication _app;
        readonly ApiState _state;

        MobileApiHost(WebApplication app, ApiState state)
        {
            _app = app;
            _state = state;
            Address = app.Urls.First().TrimEnd('/') + "/";
        }

        /// <summary>
        /// The bound address with a trailing slash, e.g. "http://127.0.0.1:5080/", as the app's
        /// ServerEndpoint setting takes it.
        /// </summary>
        public string Address { get; }

        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, DataFileName);

        /// <summary>
        /// Starts on url, which must name 127.0.0.1; port 0 takes a free port.
        /// </summary>
        public static MobileApiHost Start(string url = "http://127.0.0.1:0", string dataFile = null) =>
            StartAsync(url, dataFile).GetAwaiter().GetResult();

        public static async Task<MobileApiHost> StartAsync(string url = "http://127.0.0.1:0", string dataFile = null)
        {
            if (!IPAddress.TryParse(new Uri(url).Host, out var address) || !IPAddress.IsLoopback(address))
            {
                throw new ArgumentException($"The mobile API stand-in listens on 127.0.0.1 only, not on {url}.", nameof(url));
            }
            var state = new ApiState(dataFile ?? DefaultDataFile);

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add(url);
            MapRoutes(app, state);
            await app.StartAsync();
            return new MobileApiHost(app, state);
        }

        /// <summary>
        /// The activation code waiting for deviceId, or null when it needs none.
        /// </summary>
        public int? ActivationCode(string deviceId)
        {
            lock (_state.Sync)
            {
                return _state.ActivationCode(deviceId);
            }
        }

        /// <summary>
        /// The bytes of the last completed upload named fileName under the patient, or null.
        /// </summary>
        public byte[] UploadedFile(string patientId, string fileName)
        {
            lock (_state.Sync)
            {
                return _state.UploadedFile(patientId, fileName);
            }
        }

        /// <summary>
        /// How many times a refresh token was offered to POST /api/token.
        /// </summary>
        public int RefreshGrants
        {
            get
            {
                lock (_state.Sync)
                {
                    return _state.RefreshGrants;
                }
            }
        }

        /// <summary>
        /// Blocks or unblocks a user: a blocked user's calls and sign-ins get 403.
        /// </summary>
        public bool SetBlocked(string username, bool blocked)
        {
            lock (_state.Sync)
            {
                return _state.SetBlocked(username, blocked);
            }
        }

        public Task StopAsync() => _app.StopAsync();

        public ValueTask DisposeAsync() => _app.DisposeAsync();

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

        public static async Task Main(string[] args)
        {
            var url = "http://127.0.0.1:5080";
            var dataFile = DefaultDataFile;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls")
                {
                    url = args[++i].Split(';')[0];
                }
                else if (args[i] == "--data")
                {
                    dataFile = args[++i];
                }
            }
            await using var host = await StartAsync(url, dataFile);
            Console.WriteLine($"Mobile API stand-in on {host.Address} with {dataFile}; Ctrl+C stops it.");
            await host._app.WaitForShutdownAsync();
        }

        static IResult Json(Result result, int status = 200) =>
            Results.Text(JsonConvert.SerializeObject(result, WriteSettings), "application/json", Encoding.UTF8, status);

        static async Task<T> ReadJson<T>(HttpContext context) where T : class
        {
            using var reader = new StreamReader(context.Request.Body);
            try
            {
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync(), ReadSettings);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static bool QueryFlag(HttpContext context, string name) =>
            bool.TryParse(context.Request.Query[name], out var value) && value;

        static string Query(HttpContext context, string name) => context.Request.Query[name];

        static string Route(HttpContext context, string name) => context.Request.RouteValues[name]?.ToString();

        static int? PersonIID(HttpContext context) => int.TryParse(Route(context, "personiid"), out var value) ? value : null;

        static void MapRoutes(WebApplication app, ApiState state)
        {
            // Runs action for the bearer's session under the state lock; devices that still wait for
            // their activation code may only reach the activation and device routes.
            IResult Call(HttpContext context, Func<ApiState.Session, Result> action, bool needsActivatedDevice = true)
            {
                lock (state.Sync)
                {
                    var session = state.Authenticate(context.Request.Headers.Authorization, needsActivatedDevice, out var status);
                    return session == null ? Results.StatusCode(status) : Json(action(session));
                }
            }

            // The same for a route with a JSON body; route values are read from the context.
            Func<HttpContext, Task<IResult>> Body<T>(Func<HttpContext, T, ApiState.Session, Result> action, bool needsActivatedDevice = true) where T : class =>
                async c =>
                {
                    var body = await ReadJson<T>(c);
                    return Call(c, s => action(c, body, s), needsActivatedDevice);
                };

            app.MapGet("/api/test/ping", () => Json(Result.Ok()));

            app.MapPost("/api/token", async (HttpContext c) =>
            {
                if (!c.Request.HasFormContentType)
                {
                    return Json(Result.Fail("Formulier verwacht."), 400);
                }
                var form = await c.Request.ReadFormAsync();
                lock (state.Sync)
                {
                    var (status, result) = state.Token(name => form.TryGetValue(name, out var value) ? value.ToString() : null);
                    return Json(result, status);
                }
            });
            app.MapPost("/api/validation", Body<RestActivationData>((c, data, s) => state.Activate(s, data), false));
            app.MapGet("/api/login/UserIsAzureAdBtc", (HttpContext c) =>
            {
                lock (state.Sync)
                {
                    return Json(state.IsDirectoryUser(Query(c, "username")));
                }
            });

            app.MapGet("/api/patients", (HttpContext c) => Call(c, s => state.Patients(s, QueryFlag(c, "active"), QueryFlag(c, "own"))));
            app.MapGet("/api/patients/{id}", (HttpContext c, string id) => Call(c, s => state.PatientDetail(id)));
            app.MapGet("/api/patients/{id}/episodes", (HttpContext c, string id) => Call(c, s => state.Episodes(id, QueryFlag(c, "includeInactive"))));
            app.MapGet("/api/patients/{id}/photo", (HttpContext c, string id) => Call(c, s => state.Photo(id)));
            app.MapPut("/api/patients/{id}/photo", Body<PatientPhoto>((c, photo, s) => state.SavePhoto(Route(c, "id"), photo)));
            app.MapGet("/api/patients/{id}/appointments", (HttpContext c, string id) => Call(c, s => state.PatientAppointments(id, Query(c, "episodeId"))));
            app.MapPut("/api/patients/{id}/remarks", Body<Patient>((c, patient, s) => state.SaveRemarks(Route(c, "id"), patient)));
            app.MapGet("/api/patients/{id}/goals", (HttpContext c, string id) => Call(c, s => state.Goals(id, Query(c, "episodeId"))));
            app.MapPut("/api/patients/{id}/goals/{goalId}", Body<TreatmentGoal>((c, goal, s) => state.SaveGoal(Route(c, "id"), Route(c, "goalId"), goal)));
            app.MapGet("/api/patients/{id}/journals", (HttpContext c, string id) => Call(c, s => state.Journals(id, Query(c, "episodeId"))));
            app.MapPut("/api/patients/{id}/journals/{journalId}", Body<Journal>((c, journal, s) => state.SaveJournal(Route(c, "journalId"), journal)));
            app.MapGet("/api/patients/{id}/measurements", (HttpContext c, string id) => Call(c, s => state.Measurements(id, Query(c, "episodeId"))));
            app.MapGet("/api/patients/{id}/tasks", (HttpContext c, string id) => Call(c, s => state.PatientTasks(id)));
            app.MapPost("/api/patients/{id}/media", Body<MediaItem>((c, item, s) => state.InsertMedia(Route(c, "id"), item)));

            app.MapPost("/api/patients/{patientId}/media/{mediaId}/announce", Body<FileAnnouncement>((c, announcement, s) =>
                state.Announce(Route(c, "patientId"), Route(c, "mediaId"), announcement)));
            app.MapPost("/api/patients/{patientId}/media/{mediaId}/chunk/{chunkId:int}", async (HttpContext c, string patientId, string mediaId, int chunkId) =>
            {
                using var buffer = new MemoryStream();
                await c.Request.Body.CopyToAsync(buffer);
                return Call(c, s => state.Chunk(patientId, mediaId, chunkId, buffer.ToArray()));
            });
            app.MapGet("/api/patients/{patientId}/media/{mediaId}/status", (HttpContext c, string patientId, string mediaId) =>
                Call(c, s => state.UploadStatus(patientId, mediaId)));

            app.MapGet("/api/tasks", (HttpContext c) => Call(c, s => state.Tasks(s)));
            app.MapPut("/api/tasks/{id}", Body<DorlavanTask>((c, task, s) => state.SaveTask(Route(c, "id"), task)));

            app.MapGet("/api/devices/{id}", (HttpContext c, string id) => Call(c, s => state.GetDevice(s, id), false));
            app.MapPut("/api/devices/{id}", Body<DeviceInfo>((c, info, s) => state.SaveDevice(s, Route(c, "id"), info), false));
            app.MapDelete("/api/devices/current", (HttpContext c) => Call(c, s => state.DeleteCurrentDevice(s), false));

            app.MapGet("/api/appointments/calendars", (HttpContext c) => Call(c, s => state.Calendars(s)));
            app.MapGet("/api/appointments/types", (HttpContext c) => Call(c, s => state.AppointmentTypes()));
            app.MapGet("/api/subcompanies", (HttpContext c) => Call(c, s => state.SubCompanies()));
            foreach (var person in new[] { "", "/person/{personiid:int}" })
            {
                app.MapGet("/api/appointments/day/{year:int}/{month:int}/{day:int}" + person, (HttpContext c, int year, int month, int day) =>
                    Call(c, s => state.Appointments(s, PersonIID(c), "day", year, month, day)));
                app.MapGet("/api/appointments/week/{year:int}/{month:int}/{day:int}" + person, (HttpContext c, int year, int month, int day) =>
                    Call(c, s => state.Appointments(s, PersonIID(c), "week", year, month, day)));
                app.MapGet("/api/appointments/month/{year:int}/{month:int}" + person, (HttpContext c, int year, int month) =>
                    Call(c, s => state.Appointments(s, PersonIID(c), "month", year, month, 1)));
                app.MapPost("/api/appointments" + person, Body<Appointment>((c, appointment, s) => state.InsertAppointment(s, appointment, PersonIID(c))));
            }
            app.MapPut("/api/appointments/{appointmentId}", Body<Appointment>((c, appointment, s) =>
                state.UpdateAppointment(Route(c, "appointmentId"), appointment)));
        }
    }
}
