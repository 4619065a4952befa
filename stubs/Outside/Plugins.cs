// Stand-ins for Plugin.Media, Plugin.FilePicker, Plugin.Permissions, Plugin.Fingerprint and
// Plugin.LatestVersion: the camera, the gallery, the file picker, the permission prompt and the
// fingerprint sensor ask the phone's user (a file is named by its path); the store reports the
// installed version as the latest unless a test sets a newer store version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using StandIn;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public enum VideoQuality { Low, Medium, High }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public bool AllowCropping { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public TimeSpan DesiredLength { get; set; }
        public bool SaveToAlbum { get; set; }
        public VideoQuality Quality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync();
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
        Task<MediaFile> PickVideoAsync();
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public class CrossMedia : IMedia
    {
        public static IMedia Current { get; } = new CrossMedia();

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Only the question text uses PhotoSize, and the named file is returned as it is.
        /// Plugin.Media resizes the photo to that size, and AllowCropping is ignored here too.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => AskFile($"Camera, photo ({options.PhotoSize}): name an image file");

        public Task<MediaFile> PickPhotoAsync() => AskFile("Gallery: name an image file");

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => AskFile($"Camera, video ({options.Quality}, at most {options.DesiredLength.TotalMinutes} min): name a video file");

        public Task<MediaFile> PickVideoAsync() => AskFile("Gallery: name a video file");

        static async Task<MediaFile> AskFile(string text)
        {
            var path = await Phone.AskFile(text);
            return path == null ? null : new MediaFile(path);
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }

        public Stream GetStream() => File.OpenRead(FilePath);
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    using Plugin.FilePicker.Abstractions;

    public class CrossFilePicker : IFilePicker
    {
        public static IFilePicker Current { get; } = new CrossFilePicker();

        /// <summary>
        /// allowedTypes is ignored, so any path can be named. The real picker offers only files of
        /// the allowed types.
        /// </summary>
        public async Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var path = await Phone.AskFile("File picker: name a file");
            return path == null ? null : new FileData { FileName = Path.GetFileName(path), FilePath = path };
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    /// <summary>A permission the app asks for; the phone remembers the user's answer until the app's settings change it.</summary>
    public abstract class BasePermission
    {
        static readonly Dictionary<string, PermissionStatus> answers = new Dictionary<string, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync()
        {
            lock (answers) return Task.FromResult(answers.TryGetValue(GetType().Name, out var status) ? status : PermissionStatus.Unknown);
        }

        /// <summary>
        /// This asks the user every time, even after an earlier Allow. On a real phone, a
        /// permission that is already granted comes back as Granted with no prompt. Any answer
        /// other than "Allow" counts as Denied.
        /// </summary>
        public async Task<PermissionStatus> RequestPermissionAsync()
        {
            var answer = await Phone.Ask("permission", $"Allow the app the {GetType().Name}?", "Allow", "Deny");
            var status = answer == "Allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
            lock (answers) answers[GetType().Name] = status;
            return status;
        }

        /// <summary>The phone's app settings screen, where the user changes a permission again.</summary>
        internal static void Forget()
        {
            lock (answers) answers.Clear();
        }
    }

    public class CameraPermission : BasePermission { }
    public class StoragePermission : BasePermission { }
    public class PhotosPermission : BasePermission { }
    public class MicrophonePermission : BasePermission { }

    public partial class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        /// <summary>
        /// Plugin.Permissions only opens the settings screen. This also forgets every remembered
        /// permission answer, so the next check gives Unknown.
        /// </summary>
        public bool OpenAppSettings()
        {
            Phone.Show("opened: app settings");
            BasePermission.Forget();
            return true;
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    /// <summary>
    /// Only three statuses exist here. Plugin.Fingerprint also has others, such as
    /// FallbackRequested, TooManyAttempts and NotAvailable.
    /// </summary>
    public enum FingerprintAuthenticationResultStatus { Succeeded, Failed, Canceled }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public string CancelTitle { get; set; }
        public string FallbackTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }
}

namespace Plugin.Fingerprint
{
    using Plugin.Fingerprint.Abstractions;

    /// <summary>The phone's fingerprint sensor; a phone without one is made by setting Available to false.</summary>
    public class CrossFingerprint : IFingerprint
    {
        public static CrossFingerprint Current { get; } = new CrossFingerprint();

        public bool Available { get; set; } = true;

        /// <summary>
        /// The argument is ignored. The answer is just the Available flag, not a check of the
        /// sensor.
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Available);

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            var answer = await Phone.Ask("fingerprint", $"{authRequestConfig.Title}: {authRequestConfig.Reason}", "touch", "other finger", authRequestConfig.CancelTitle ?? "cancel");
            var status = answer == "touch" ? FingerprintAuthenticationResultStatus.Succeeded
                : answer == "other finger" ? FingerprintAuthenticationResultStatus.Failed
                : FingerprintAuthenticationResultStatus.Canceled;
            return new FingerprintAuthenticationResult { Status = status };
        }
    }
}

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }

    public class CrossLatestVersion : ILatestVersion
    {
        public static CrossLatestVersion Current { get; } = new CrossLatestVersion();

        /// <summary>The version the store offers; unset, the installed version is the latest.</summary>
        public string StoreVersion { get; set; }

        public Task<bool> IsUsingLatestVersion()
            => Task.FromResult(StoreVersion == null || new Version(StoreVersion) <= new Version(Xamarin.Essentials.VersionTracking.CurrentVersion));

        public Task OpenAppInStore()
        {
            StandIn.Phone.Show("opened: app store page of the app");
            return Task.CompletedTask;
        }
    }
}
