/*
 * Runs the media flows on the signed-in phone and checks what the API host received: a camera
 * photo from the Media screen, a file picked from a patient's detail, a recorded sound, scanned
 * pages joined into one PDF, the Media screen's actions on a stored item, denied permissions, and
 * an upload resumed after the app starts again. MediaScreen signs in, declines fingerprint use and
 * opens Media from the menu. NewFile puts test files in the data folder's cache directory, and
 * Listed builds an item's expected list line. Uploads are awaited by polling the screen or the API
 * host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using StandIn;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Droid;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>The media jobs on the phone: add photos, files, audio and scans to a patient, the Media screen, permissions, the queue across starts.</summary>
    public class MediaJobTests
    {
        /// <summary>jvdberg's first sign-in on the phone (pincode 12345, no fingerprint), then Media from the menu.</summary>
        static Device MediaScreen(PhoneHost phone)
        {
            // Unlike the other sign-ins, the fingerprint step is declined by tapping
            // btnDoNotUseFingerprint rather than by reporting no sensor.
            phone.Type("txtUsername", "jvdberg").Tap("btnNext").Type("txtPassword", "Welkom01").Tap("btnLogin").Tap("btnAccept")
                .Type("txtActivationCode", phone.Api.ActivationCode(Core.Helpers.Settings.DeviceId).ToString()).Tap("btnActivate")
                .Type("txtField", "12345").Type("txtField", "12345").Tap("btnDoNotUseFingerprint");
            return Media(phone.Device);
        }

        static Device Media(Device device)
        {
            // Waits for the calendar page before using the menu, then for the Media title.
            PhoneHost.WaitFor(device, "== MainView: Agenda");
            device.Menu("media");
            PhoneHost.WaitFor(device, "== MainView: Media");
            return device;
        }


        /// <summary>A file on the phone, in its cache where the app keeps media, or a 1x1 PNG.</summary>
        static string NewFile(string folder, string name, int size = 0)
        {
            // CreateDirectory makes the cache folder only if it is missing, so repeated calls
            // share it.
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName, name);
            // A positive size gives that many bytes from i * 31 % 251, e.g. 0, 31, 62, with i = 9
            // giving 279 % 251 = 28; size 0 gives the fixed image.
            File.WriteAllBytes(path, size > 0 ? Enumerable.Range(0, size).Select(i => (byte)(i * 31 % 251)).ToArray()
                : Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            return path;
        }

        /// <summary>
        /// For example Listed("knie.jpg", "Toegevoegd") is the line of an uploaded item for the
        /// test's patient.
        /// </summary>
        static string Listed(string name, string status) => $"\"{name}\" | txtPatient TextView \"Vries, de, Anna\" | txtStatus TextView \"{status}\"";

        [Fact]
        public void PhotoFromTheMediaScreenOrAFileFromThePatientIsQueuedAndUploaded()
        {
            // This quality setting makes the camera request show "(Small)".
            using var phone = new PhoneHost(new Dictionary<string, string> { ["PhotoTakeQuality"] = "1" });
            var device = MediaScreen(phone);
            var photo = NewFile(phone.DataFolder, "shot.jpg", 150000);

            // The camera asks for two permissions, both allowed, then the photo path answers the
            // camera request.
            phone.Tap("btnTakePhoto").Answer("Foto maken").Answer("Allow").Answer("Allow");
            Assert.Contains("? file: Camera, photo (Small)", phone.Screen);
            phone.Answer(photo).Tap("btnSave");
            Assert.Contains("? alert: Er is nog geen patiënt geselecteerd", phone.Screen);
            // The episodes that could not be fetched once are fetched when the episode is picked.
            var calls = 0;
            // Only the first episode fetch gets the failed result; later calls get null from the
            // handler, and picking the episode fetches them again.
            Answering<IPatientDataService>.Replace("GetPatientEpisodes", args =>
                Interlocked.Increment(ref calls) == 1 ? Task.FromResult(Result<List<TreatmentEpisode>>.FailedResult("Geen verbinding")) : null);
            // OK dismisses the alert, index 1 picks the patient, and a second OK dismisses the
            // next dialog before the episode is chosen.
            phone.Answer("OK").Tap("btnPatient").Item("lstPatients", 1).Answer("OK").Tap("btnEpisode").Answer("Knieklachten rechts");
            Assert.Contains("btnEpisode Button \"Knieklachten rechts\"", phone.Screen);
            // A name of only a space is rejected as no file name.
            phone.Type("txtName", " ").Tap("btnSave");
            Assert.Contains("? alert: Er is geen bestandsnaam opgegeven", phone.Screen);
            phone.Answer("OK").Type("txtName", "knie").Tap("btnSave");
            // The photo's .jpg extension is added to the typed name, and the stored bytes must
            // equal the photo file's bytes.
            PhoneHost.WaitFor(device, Listed("knie.jpg", "Toegevoegd"));
            Assert.Equal(File.ReadAllBytes(photo), phone.Api.UploadedFile("2001", "knie.jpg"));

            // From the patient's detail screen a picked file is for that patient; one that cannot be read is reported.
            var letter = NewFile(phone.DataFolder, "brief.docx", 3000);
            device.Menu("patientlist");
            PhoneHost.WaitFor(device, "\"Jansen, Bram\"");
            // Appending ".weg" gives a path with no file, so the pick fails with an alert.
            phone.Item("list", 1).Tap("btnAddMedia").Answer("Bestand kiezen").Answer(letter + ".weg");
            Assert.Contains("? alert: Het is niet gelukt om een bestand te selecteren", phone.Screen);
            phone.Answer("OK").Tap("btnAddMedia").Answer("Bestand kiezen").Answer(letter);
            // Started from the detail screen, the patient is already set.
            Assert.Contains("btnPatient Button \"Vries, de, Anna\"", phone.Type("txtName", "brief").Screen);
            phone.Tap("btnSave");
            // This screen is not watched for the item, so the API host is polled up to 200 times
            // at 100 ms, about twenty seconds.
            for (var i = 0; i < 200 && phone.Api.UploadedFile("2001", "brief.docx") == null; i++) Thread.Sleep(100);
            Assert.Equal(File.ReadAllBytes(letter), phone.Api.UploadedFile("2001", "brief.docx"));
        }

        [Fact]
        public void RecordedAudioIsQueuedAndUploaded()
        {
            using var phone = new PhoneHost();
            var device = MediaScreen(phone);
            var sound = NewFile(phone.DataFolder, "voice.m4a", 5000);

            // After the microphone permission, recording asks for a file that serves as the
            // recording; stop and add open the add-media screen.
            phone.Tap("btnRecordAudio").Answer("Allow").Tap("btnRecord");
            Assert.Contains("? file: Microphone, recording: name a sound file", phone.Screen);
            phone.Answer(sound).Tap("btnStop").Tap("btnAdd");
            Assert.Contains("== AddMediaView", phone.Screen);
            phone.Tap("btnPatient").Item("lstPatients", 1).Type("txtName", "stem").Tap("btnSave");
            PhoneHost.WaitFor(device, Listed("stem.m4a", "Toegevoegd"));
            Assert.Equal(File.ReadAllBytes(sound), phone.Api.UploadedFile("2001", "stem.m4a"));
        }

        [Fact]
        public void ScannedPagesAreUploadedAsOnePdf()
        {
            using var phone = new PhoneHost();
            var device = MediaScreen(phone);
            var page = NewFile(phone.DataFolder, "page.png");

            // Saving a scan without pages is rejected before any page is added.
            phone.Tap("btnScan").Tap("btnPatient").Item("lstPatients", 1).Tap("btnSave");
            Assert.Contains("? alert: Er zijn nog geen pagina's toegevoegd", phone.Screen);
            // The camera needs two permission answers and the gallery one; the same image is used
            // for both pages, and the second is listed as "2.".
            phone.Answer("OK").Tap("btnAddPage").Answer("Foto maken").Answer("Allow").Answer("Allow").Answer(page);
            phone.Tap("btnAddPage").Answer("Kies foto uit galerij").Answer("Allow").Answer(page);
            Assert.Contains("[1] txtTitle TextView \"2.\"", phone.Screen);
            phone.Type("txtName", "verwijzing").Tap("btnSave");
            PhoneHost.WaitFor(device, Listed("verwijzing.pdf", "Toegevoegd"));
            // Latin1 maps every byte to one character, so the PDF's bytes can be searched as text.
            var pdf = Encoding.Latin1.GetString(phone.Api.UploadedFile("2001", "verwijzing.pdf"));
            Assert.StartsWith("%PDF", pdf);
            // The lookahead excludes "/Pages", so only page objects count, one per scanned page.
            Assert.Equal(2, Regex.Matches(pdf, @"/Type\s*/Page\b(?!s)").Count);
        }

        [Fact]
        public void MediaScreenOpensSavesDeletesAndUploadsAFailedItemAgain()
        {
            using var phone = new PhoneHost();
            var video = NewFile(phone.DataFolder, "oefening.mp4", 70000);
            // A failed item is stored before sign-in, so the Media screen lists it as failed when
            // it opens.
            Mvx.Resolve<IDatabaseService>().UpsertMediaItem(new MediaItemStorage
            {
                Path = video, FileName = "oefening", Extension = ".mp4", MediaType = MediaType.Video,
                Patient = new Patient { Id = "2001", DisplayName = "Vries, de, Anna" }, Status = MediaUploadStatus.Failed
            });
            var device = MediaScreen(phone);
            Assert.Contains(Listed("oefening.mp4", "Uploaden mislukt"), phone.Screen);

            phone.Item("list", 0).Answer("Opnieuw uploaden");
            PhoneHost.WaitFor(device, Listed("oefening.mp4", "Toegevoegd"));
            Assert.Equal(File.ReadAllBytes(video), phone.Api.UploadedFile("2001", "oefening.mp4"));

            phone.Item("list", 0);
            // Once uploaded, the item's sheet no longer offers a new upload.
            Assert.DoesNotContain("Opnieuw uploaden", phone.Screen);
            // Opening shares the file through a file provider with its video type; saving copies
            // it into storage/Movies under the data folder.
            phone.Answer("Openen").Item("list", 0).Answer("Opslaan op toestel");
            Assert.Contains("opened: android.intent.action.VIEW content://nl.torlelia.dorlavan.fileprovider/oefening.mp4 (video/mp4)", Phone.Shown);
            Assert.Equal(File.ReadAllBytes(video), File.ReadAllBytes(Path.Combine(phone.DataFolder, "storage", "Movies", "oefening.mp4")));
            // With the file moved away, saving fails with an alert; it is moved back so deleting
            // can remove it.
            File.Move(video, video + ".weg");
            phone.Item("list", 0).Answer("Opslaan op toestel");
            PhoneHost.WaitFor(device, "? alert: Het is niet gelukt om het bestand op te slaan.");
            phone.Answer("OK");
            File.Move(video + ".weg", video);
            // Deleting empties the list and removes the file itself.
            phone.Item("list", 0).Answer("Verwijderen");
            PhoneHost.WaitFor(device, "list MvxListView 0 items");
            Assert.False(File.Exists(video));
        }

        [Fact]
        public void ADeniedPermissionGivesTheMessageAndTheWayToTheSettings()
        {
            using var phone = new PhoneHost();
            MediaScreen(phone);

            phone.Tap("btnTakePhoto").Answer("Foto maken").Answer("Deny");
            // Denying a permission asks whether to change the app's rights, and "Ja" opens the app
            // settings.
            Assert.Contains("? confirm: Uw heeft de 'CameraPermission' rechten uit staan om deze actie uit te voeren, wilt u de rechten van deze applicatie aanpassen?", phone.Screen);
            phone.Answer("Ja");
            Assert.Contains("opened: app settings", Phone.Shown);
            // Storage and microphone denials give the same question with their own permission
            // names.
            phone.Tap("btnPickFile").Answer("Deny");
            Assert.Contains("? confirm: Uw heeft de 'StoragePermission' rechten", phone.Screen);
            phone.Answer("Nee").Tap("btnRecordAudio").Answer("Deny");
            Assert.Contains("? confirm: Uw heeft de 'MicrophonePermission' rechten", phone.Screen);
        }

        [Fact]
        public void PendingUploadResumesWhenTheAppStartsAgainAndOldUploadsAreCleared()
        {
            using var phone = new PhoneHost();
            // 150000 bytes in chunks of 65536 make three chunks: 65536, 65536 and 18928.
            var photo = NewFile(phone.DataFolder, "rug.jpg", 150000);
            MediaScreen(phone);
            // What a run stopped after the first chunk leaves behind, and an upload finished two hours ago.
            var anna = new Patient { Id = "2001", DisplayName = "Vries, de, Anna" };
            // Marked as uploading with a media id and chunk size, as a run leaves it after the
            // first chunk.
            var pending = new MediaItemStorage { Path = photo, FileName = "rug", Extension = ".jpg", Patient = anna, Status = MediaUploadStatus.Uploading, MediaId = Guid.NewGuid().ToString(), ChunkSize = 65536 };
            var data = Mvx.Resolve<IPatientDataService>();
            // The upload is announced with the full length and the first chunk is sent at offset
            // 0, so the server already holds part of the file.
            Assert.True(data.AnnounceMediaUpload("2001", pending.MediaId, new FileAnnouncement { FileName = "rug.jpg", Length = 150000 }).Result.Success);
            Assert.True(data.UploadMedia("2001", pending.MediaId, 0, File.ReadAllBytes(photo).Take(65536).ToArray()).Result.Success);
            var db = Mvx.Resolve<IDatabaseService>();
            db.UpsertMediaItem(pending);
            // An upload finished two hours ago is stored so the next start can be checked to drop
            // it from the list.
            db.UpsertMediaItem(new MediaItemStorage { FileName = "oud", Extension = ".jpg", Patient = anna, Status = MediaUploadStatus.Uploaded, TimeStamp = DateTime.UtcNow.AddHours(-2) });
            // Disposing the device ends the first run, and the next start has no access token and
            // is unlocked by the pincode.
            phone.Device.Dispose();
            Core.Helpers.Settings.AccessToken = null;

            // A new device on the same data folder starts the app again and reads the same
            // database.
            using var again = new Device(phone.DataFolder);
            again.Start(typeof(MainApplication));
            again.Type("txtField", "12345");
            // The pending item reaching "Toegevoegd" with the whole file on the server shows the
            // upload resumed; the old item is gone from the list.
            var screen = PhoneHost.WaitFor(Media(again), Listed("rug.jpg", "Toegevoegd"));
            Assert.DoesNotContain("oud.jpg", screen);
            Assert.Equal(File.ReadAllBytes(photo), phone.Api.UploadedFile("2001", "rug.jpg"));
        }
    }
}
