/*
 * Extension methods that collect photos, videos, files, audio and scans for an optional patient
 * and hand them to the add-media screens. Each capture or pick path first pauses TimeOutHelper and
 * checks its permissions through CheckPermission. Photo, video and file paths copy the media into
 * the app cache via SaveToTempFile and wrap it in a MediaItemStorage with a timestamped display
 * name and an extension. Photo capture and pick have variants that return the item instead of
 * navigating. Failures go through vm.GetAsync or vm.TryAsync with a Dutch message. Photo size and
 * video quality come from Settings.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Torlelia.Dorlavan.Core.Helpers;
using Xamarin.Essentials;

namespace Torlelia.Dorlavan.Core
{
    public static class MediaHelperExtension
    {
        /// <summary>
        /// The same file name always maps to the same cache path, so a later item with that name
        /// replaces the earlier file.
        /// </summary>
        public static string GetTempFilePath(this string filename)
        {
            return Path.Combine(FileSystem.CacheDirectory, filename);
        }

        /// <summary>
        /// Copies the stream to a cache file named after the given file name, overwriting any file
        /// of that name, and closes the stream; returns null on any failure.
        /// </summary>
        public static string SaveToTempFile(this BaseViewModel vm, Stream data, string filename)
        {
            try
            {
                var tempfile = GetTempFilePath(filename);
                // Rewinding lets a seekable stream be copied whole even if it was already partly
                // read. Non-seekable streams are copied from wherever they stand.
                if (data.CanSeek)
                    data.Seek(0, SeekOrigin.Begin);
                // The using block disposes the caller's stream once it is copied.
                using (data)
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    data.CopyTo(memoryStream);
                    File.WriteAllBytes(tempfile, memoryStream.ToArray());
                }

                return tempfile;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task TakePhotoAsync(this BaseViewModel vm, Patient patient = null)
        {
            var mediaItemStorage = await vm.TakePhotoToStorageAsync(patient);
            if (mediaItemStorage != null)
                await vm.NavigationService.Navigate<AddMediaViewModel, MediaItemStorage>(mediaItemStorage);
        }

        public static async Task<MediaItemStorage> TakePhotoToStorageAsync(this BaseViewModel vm, Patient patient = null)
        {
            // While paused, ShouldLogOut refreshes the activity stamp instead of reporting a
            // timeout, so time spent in the camera does not count toward auto log-off.
            TimeOutHelper.Instance.Pause();

            return await vm.GetAsync(async () =>
            {
                await CrossMedia.Current.Initialize();

                // Camera and then storage permission are checked in order. The first one refused
                // returns null without asking for the next.
                var cameraPerm = await HasPermission(new CameraPermission());
                if (!cameraPerm) return null;
                var storagePerm = await HasPermission(new StoragePermission());
                if (!storagePerm) return null;

                // PhotoSize comes from Settings.PhotoTakeQuality through
                // GetPhotoQualityFromSettings.
                using var recentImage = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = GetPhotoQualityFromSettings()
                });
                if (recentImage != null)
                {
                    // The name of the device file keeps its extension. ".jpg" is used only when
                    // the path yields no file name.
                    var filename = Path.GetFileName(recentImage.Path);
                    var temppath = SaveToTempFile(vm, recentImage.GetStream(), filename);
                    // For photos, the cached file serves as both the item and its thumbnail. The
                    // display name is "Afbeelding" plus the local time as "_yyyyMMdd_HHmmss".
                    return new MediaItemStorage()
                    {
                        Path = temppath,
                        ThumbnailPath = temppath,
                        MediaType = MediaType.Photo,
                        FileName = "Afbeelding" + DateTime.Now.ToString("_yyyyMMdd_HHmmss"),
                        Extension = string.IsNullOrEmpty(filename) ? ".jpg" : Path.GetExtension(filename),
                        Patient = patient
                    };
                }

                return null;
            }, "Het is niet gelukt om een foto te maken");
        }

        /// <summary>
        /// A cancel or dismissal matches neither label, so nothing happens.
        /// </summary>
        public static async Task ShowPhotoMenuAsync(this BaseViewModel vm, Patient patient = null)
        {
            var take_photo = "Foto maken";
            var pick_photo = "Kies foto uit galerij";
            var result = await UserDialogs.Instance.ActionSheetAsync("Foto toevoegen", "Annuleren", null, null, take_photo, pick_photo);

            if (result == pick_photo)
                await PickPhotoAsync(vm, patient);
            else if (result == take_photo)
                await TakePhotoAsync(vm, patient);
        }

        public static async Task ShowVideoMenuAsync(this BaseViewModel vm, Patient patient = null)
        {
            var take_video = "Video opnemen";
            var pick_video = "Kies video uit galerij";

            var result = await UserDialogs.Instance.ActionSheetAsync("Video toevoegen", "Annuleren", null, null, take_video, pick_video);
            if (result == pick_video)
                await PickVideoAsync(vm, patient);
            else if (result == take_video)
                await TakeVideoAsync(vm, patient);
        }

        private static async Task PickPhotoAsync(this BaseViewModel vm, Patient patient = null)
        {
            var mediaItemStorage = await vm.PickPhotoToStorageAsync(patient);
            if (mediaItemStorage != null)
                await vm.NavigationService.Navigate<AddMediaViewModel, MediaItemStorage>(mediaItemStorage);
        }

        public static async Task<MediaItemStorage> PickPhotoToStorageAsync(this BaseViewModel vm, Patient patient = null)
        {
            TimeOutHelper.Instance.Pause();

            return await vm.GetAsync(async () =>
            {
                await CrossMedia.Current.Initialize();
                var photoPerm = await HasPermission(new PhotosPermission());
                if (!photoPerm) return null;

                // Picking from the gallery only needs photos permission, unlike taking a photo.
                using var photo = await CrossMedia.Current.PickPhotoAsync();
                if (photo != null)
                {
                    var filename = Path.GetFileName(photo.Path);
                    var temppath = SaveToTempFile(vm, photo.GetStream(), filename);
                    return new MediaItemStorage()
                    {
                        Path = temppath,
                        ThumbnailPath = temppath,
                        MediaType = MediaType.Photo,
                        FileName = "Afbeelding" + DateTime.Now.ToString("_yyyyMMdd_HHmmss"),
                        Extension = string.IsNullOrEmpty(filename) ? ".jpg" : Path.GetExtension(filename),
                        Patient = patient
                    };
                }

                return null;
            }, "Het is niet gelukt om een foto te selecteren");
        }

        private static async Task PickVideoAsync(this BaseViewModel vm, Patient patient = null)
        {
            TimeOutHelper.Instance.Pause();

            await vm.TryAsync(async () =>
                {
                    await CrossMedia.Current.Initialize();
                    var photoPerm = await HasPermission(new PhotosPermission());
                    if (!photoPerm) return;

                    using var video = await CrossMedia.Current.PickVideoAsync();
                    if (video != null)
                    {
                        var filename = Path.GetFileName(video.Path);
                        var temppath = SaveToTempFile(vm, video.GetStream(), filename);
                        // Videos get no thumbnail path, and their extension is empty when the
                        // picked path has no file name.
                        var mediaItemStorage = new MediaItemStorage()
                        {
                            Path = temppath,
                            MediaType = MediaType.Video,
                            FileName = "Video" + DateTime.Now.ToString("_yyyyMMdd_HHmmss"),
                            Extension = string.IsNullOrEmpty(filename) ? "" : Path.GetExtension(filename),
                            Patient = patient
                        };
                        await vm.NavigationService.Navigate<AddMediaViewModel, MediaItemStorage>(mediaItemStorage);
                    }
                }, "Het is niet gelukt om een video te selecteren", true);
        }

        public static async Task PickFileAsync(this BaseViewModel vm, Patient patient = null)
        {
            TimeOutHelper.Instance.Pause();

            await vm.TryAsync(async () =>
                {
                    var storagePerm = await HasPermission(new StoragePermission());
                    if (!storagePerm) return;

                    // The name comes from the picker's file data rather than from a path. It is
                    // used both for the cache file and for the extension.
                    var file = await CrossFilePicker.Current.PickFile();
                    if (file != null)
                    {
                        var filename = file.FileName;

                        var extension = string.IsNullOrEmpty(filename) ? "" : Path.GetExtension(filename);
                        var temppath = SaveToTempFile(vm, file.GetStream(), filename);
                        var mediaItemStorage = new MediaItemStorage()
                        {
                            Path = temppath,
                            MediaType = MediaType.File,
                            FileName = "Bestand" + DateTime.Now.ToString("_yyyyMMdd_HHmmss"),
                            Extension = extension,
                            Patient = patient
                        };
                        await vm.NavigationService.Navigate<AddMediaViewModel, MediaItemStorage>(mediaItemStorage);
                    }
                }, "Het is niet gelukt om een bestand te selecteren",true);
        }

        private static async Task TakeVideoAsync(this BaseViewModel vm, Patient patient = null)
        {
            TimeOutHelper.Instance.Pause();

            await vm.TryAsync(async () =>
                {
                    await CrossMedia.Current.Initialize();
                    var cameraPerm = await HasPermission(new CameraPermission());
                    if (!cameraPerm) return;
                    var micPerm = await HasPermission(new MicrophonePermission());
                    if (!micPerm) return;
                    var storagePerm = await HasPermission(new StoragePermission());
                    if (!storagePerm) return;

                    // Asks the camera for up to 8 minutes of video, keeps it out of the photo
                    // album, and takes quality from Settings.VideoRecordingQuality.
                    using var video = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                    {
                        DesiredLength = TimeSpan.FromMinutes(8),
                        SaveToAlbum = false,
                        Quality = GetVideoQualityFromSettings()
                    });
                    if (video != null)
                    {
                        var filename = Path.GetFileName(video.Path);

                        var extension = string.IsNullOrEmpty(filename) ? "" : Path.GetExtension(filename);
                        var temppath = SaveToTempFile(vm, video.GetStream(), filename);
                        var mediaItemStorage = new MediaItemStorage()
                        {
                            Path = temppath,
                            MediaType = MediaType.Video,
                            FileName = "Video" + DateTime.Now.ToString("_yyyyMMdd_HHmmss"),
                            Extension = extension,
                            Patient = patient
                        };
                        await vm.NavigationService.Navigate<AddMediaViewModel, MediaItemStorage>(mediaItemStorage);
                    }
                }, "Het is niet gelukt om een video te maken", true);
        }

        public static async Task TakeAudioAsync(this BaseViewModel vm, Patient patient = null)
        {
            TimeOutHelper.Instance.Pause();
            await vm.TryAsync(async () =>
                {
                    var micPerm = await HasPermission(new MicrophonePermission());
                    if (!micPerm) return;

                    // The recording screen returns the item, with Path already set. When it
                    // returns null, nothing further happens.
                    var mediaItemStorage = await vm.NavigationService.Navigate<RecordAudioViewModel, MediaItemStorage>();

                    if (mediaItemStorage != null)
                    {
                        // The extension comes from the recorded file's path. The rest of the
                        // metadata is overwritten here.
                        var extension = Path.GetExtension(mediaItemStorage.Path);
                        mediaItemStorage.MediaType = MediaType.Audio;
                        mediaItemStorage.FileName = "Audio" + DateTime.Now.ToString("_yyyyMMdd_HHmmss");
                        mediaItemStorage.Extension = extension;
                        mediaItemStorage.Patient = patient;
                        await vm.NavigationService.Navigate<AddMediaViewModel, MediaItemStorage>(mediaItemStorage);
                    }
                }, "Het is niet gelukt om een video te maken", true);
        }

        /// <summary>
        /// Asks for no permission and sets no pause. It only prefills a file item with a ".pdf"
        /// extension and opens the scan screen.
        /// </summary>
        public static async Task AddScannedMediaAsync(this BaseViewModel vm, Patient patient = null)
        {
            var mediaItemStorage = new MediaItemStorage();
            mediaItemStorage.MediaType = MediaType.File;
            mediaItemStorage.Patient = patient;
            mediaItemStorage.FileName = "Inscannen" + DateTime.Now.ToString("_yyyyMMdd_HHmmss");
            mediaItemStorage.Extension = ".pdf";
            await vm.NavigationService.Navigate<AddScannedMediaViewModel, MediaItemStorage>(mediaItemStorage);
        }

        /// <summary>
        /// Only a final status of Granted from CheckPermission counts as permission.
        /// </summary>
        public static async Task<bool> HasPermission(BasePermission permission)
        {
            return await CheckPermission(permission) == PermissionStatus.Granted;
        }

        /// <summary>
        /// A status of Granted is returned at once. On iOS, Denied offers to open the app settings
        /// and returns without asking again. Any other status not granted is requested once, and if
        /// it is still refused the settings prompt is offered. Example: Android Denied leads to a
        /// request, the user allows it, and Granted is returned.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermission(BasePermission permission)
        {
            var status = await permission.CheckPermissionStatusAsync();

            var checkAgain = false;
            if (status == PermissionStatus.Denied)
            {
                if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    if (await UserDialogs.Instance.ConfirmAsync(
                        "Uw heeft de '" + permission.GetType().Name + "' rechten uit staan om deze actie uit te voeren, wilt u de rechten van deze applicatie aanpassen?", null, "Ja",
                        "Nee"))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return status;
                }

                checkAgain = true;
            }

            // checkAgain is set only for Denied, which is already not Granted, so this branch runs
            // for every status other than Granted.
            if (checkAgain || status != PermissionStatus.Granted)
            {
                status = await permission.RequestPermissionAsync();
                if (status != PermissionStatus.Granted)
                {
                    if (await UserDialogs.Instance.ConfirmAsync(
                        "Uw heeft de '" + permission.GetType().Name + "' rechten uit staan om deze actie uit te voeren, wilt u de rechten van deze applicatie aanpassen?", null, "Ja",
                        "Nee"))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return status;
                }
            }

            return status;
        }

        /// <summary>
        /// Maps the stored quality one to one, and any other stored value falls back to Medium.
        /// </summary>
        private static VideoQuality GetVideoQualityFromSettings()
        {
            switch (Settings.VideoRecordingQuality)
            {
                case Settings.PhotoVideoQuality.Low:
                    return VideoQuality.Low;
                case Settings.PhotoVideoQuality.Medium:
                    return VideoQuality.Medium;
                case Settings.PhotoVideoQuality.High:
                    return VideoQuality.High;
            }

            return VideoQuality.Medium;
        }

        /// <summary>
        /// Low maps to Small, Medium to Medium and High to Large, and any other value falls back to
        /// Medium.
        /// </summary>
        private static PhotoSize GetPhotoQualityFromSettings()
        {
            switch (Settings.PhotoTakeQuality)
            {
                case Settings.PhotoVideoQuality.Low:
                    return PhotoSize.Small;
                case Settings.PhotoVideoQuality.Medium:
                    return PhotoSize.Medium;
                case Settings.PhotoVideoQuality.High:
                    return PhotoSize.Large;
            }

            return PhotoSize.Medium;
        }
    }
}
