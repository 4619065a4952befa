// Stand-in for the Android platform the app calls (Android.App, Android.Content, Android.OS,
// Android.Runtime, Android.Util, Android.Net, Android.Provider, Android.Media, Java.IO, Java.Util):
// activities and intents run on the Device; files live in the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    /// <summary>The Java name of a class; a layout names a custom view by it (slashes or dots).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public class DisplayMetrics
    {
        public float Density { get; set; } = 1f;
        /// <summary>
        /// These are fixed at 1080 by 1920 pixels at density 1 here, unlike Android, which reports
        /// the device's real screen.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, KeyboardHidden = 32, ScreenSize = 1024 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>Knows the installed app, as its manifest describes it.</summary>
    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
            => packageName == StandIn.Res.PackageName ? new PackageInfo { PackageName = packageName, VersionName = StandIn.Res.VersionName } : throw new NameNotFoundException(packageName);

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>The app's resources: ids named by the Resource designer class, strings from Resources/values.</summary>
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        public string GetResourceEntryName(int resid) => StandIn.Res.NameOf(resid) ?? throw new NotFoundException(resid);

        public string GetString(int resid) => StandIn.Res.String(StandIn.Res.NameOf(resid));

        public class NotFoundException : Exception
        {
            public NotFoundException(int id) : base($"Resource ID #0x{id:x}") { }
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        NewDocument = 0x80000,
        ClearTask = 0x8000,
        NoHistory = 0x40000000,
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    /// <summary>A context: the app's resources and folders, and the way to start activities and reach other apps.</summary>
    public abstract class Context
    {
        public virtual Resources Resources => StandIn.Res.Resources;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => StandIn.Res.PackageName;
        public PackageManager PackageManager => new PackageManager();
        public Java.IO.File CacheDir => new Java.IO.File(Xamarin.Essentials.FileSystem.CacheDirectory);
        public Java.IO.File FilesDir => new Java.IO.File(Xamarin.Essentials.FileSystem.AppDataDirectory);

        readonly Dictionary<string, object> services = new Dictionary<string, object>();

        public virtual object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    // Only "input_method" gives a service here; every other name gives null,
                    // unlike Android, which returns its system services for names such as
                    // "connectivity".
                    services[name] = service = name == "input_method" ? new Android.Views.InputMethods.InputMethodManager() : null;
                }
                return service;
            }
        }

        public virtual void StartActivity(Intent intent) => StandIn.Device.Current.StartActivity(intent, this as Android.App.Activity);

        /// <summary>A broadcast to the system (e.g. the media scanner) is shown as sent.</summary>
        public virtual void SendBroadcast(Intent intent) => StandIn.Phone.Show($"broadcast: {intent.Action} {intent.Data}");
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        /// <summary>
        /// The context is ignored here; Android takes the component's package from it.
        /// </summary>
        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public Type Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var value) ? value as string : null;

        public override string ToString() => Component?.Name ?? $"{Action}{(Package == null ? "" : " " + Package)}{(Data == null ? "" : " " + Data)}{(Type == null ? "" : " (" + Type + ")")}";
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
    }

    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryMovies = "Movies";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryMusic = "Music";

        /// <summary>The phone's shared storage, in the data folder.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
            => new Java.IO.File(Directory.CreateDirectory(Path.Combine(StandIn.Phone.DataFolder, "storage", type)).FullName);
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }
}

namespace Android.Media
{
    public static class ThumbnailUtils
    {
        /// <summary>A video's preview frame; nothing is decoded, the bitmap only names its source.</summary>
        public static Android.Graphics.Bitmap CreateVideoThumbnail(string filePath, Android.Provider.ThumbnailKind kind)
            => File.Exists(filePath) ? new Android.Graphics.Bitmap(96, 96, filePath) : null;
    }

    public enum AudioSource { Mic = 1 }
    public enum OutputFormat { Mpeg4 = 2 }
    public enum AudioEncoder { Aac = 3 }

    /// <summary>The microphone: from Start the person names a sound file (the recorded sound), which is written to the output file.</summary>
    public class MediaRecorder
    {
        string outputFile;

        /// <summary>
        /// These setters keep nothing and Prepare checks nothing, unlike Android's MediaRecorder,
        /// which throws IllegalStateException when its calls come out of order.
        /// </summary>
        public void SetAudioSource(AudioSource source) { }
        public void SetOutputFormat(OutputFormat format) { }
        public void SetAudioEncoder(AudioEncoder encoder) { }
        public void SetOutputFile(string path) => outputFile = path;
        public void Prepare() { }

        /// <summary>
        /// Start returns at once. The file is copied only once the person names one, and if they
        /// name none, no file is written.
        /// </summary>
        public void Start() => StandIn.Phone.AskFile("Microphone, recording: name a sound file")
            .ContinueWith(t => { if (t.Result != null) File.Copy(t.Result, outputFile, true); });

        /// <summary>
        /// Stop does nothing here; Android's throws a RuntimeException when no audio has been
        /// recorded yet.
        /// </summary>
        public void Stop() { }
        public void Release() { }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string[] DataSchemes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
    }

    /// <summary>The app's process-wide object; the Device creates it first and calls OnCreate.</summary>
    public class Application : Context
    {
        public static Context Context { get; internal set; }

        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityDestroyed(Activity activity);
        }
    }

    /// <summary>The framework's own fragment manager; the app puts its fragments in the support one.</summary>
    public class FragmentManager
    {
        /// <summary>
        /// This is always 0 and popping does nothing here, unlike Android, which counts and pops
        /// the transactions added to the back stack.
        /// </summary>
        public int BackStackEntryCount => 0;

        public void PopBackStack() { }
    }

    /// <summary>A screen. The Device makes the lifecycle calls in Android's order on its UI thread.</summary>
    public class Activity : Context
    {
        public Intent Intent { get; internal set; }
        public string Title { get; set; }
        public View ContentView { get; private set; }
        public bool IsFinishing { get; internal set; }
        public bool IsResumed { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        internal bool Stopped;
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        /// <summary>The options menu as last built by OnCreateOptionsMenu.</summary>
        public IMenu OptionsMenu { get; internal set; }

        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        public virtual void SetContentView(int layoutResID) => SetContentView(StandIn.Inflater.Inflate(this, layoutResID, BindingSource));

        public virtual void SetContentView(View view)
        {
            ContentView = view;
            ContentChanged();
        }

        internal virtual object BindingSource => null;

        internal virtual void ContentChanged() { }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void Finish() => StandIn.Device.Current.Finish(this);

        public void SetResult(Result resultCode, Intent data = null) => (ResultCode, ResultData) = (resultCode, data);

        public void InvalidateOptionsMenu() => StandIn.Device.Post(() => StandIn.Device.Current.BuildOptionsMenu(this));

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal virtual void BuildOptionsMenu(IMenu menu) => OnCreateOptionsMenu(menu);
        internal virtual bool SelectOptionsItem(IMenuItem item) => OnOptionsItemSelected(item);
        internal virtual void ForEachFragment(Action<AndroidX.Fragment.App.Fragment> action) { }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) => Path = path;

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        /// <summary>
        /// This changes no permission here and only reports whether the path exists, unlike Java,
        /// which sets the read permission and reports whether that worked.
        /// </summary>
        public bool SetReadable(bool readable) => Exists();

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class Locale
    {
        public Locale(string language) => Language = language;

        public string Language { get; }
    }

    public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14 }

    /// <summary>A point in time by its fields; months count from 0, as in Java.</summary>
    public class Calendar
    {
        DateTime value;

        Calendar(DateTime value) => this.value = value;

        public static Calendar Instance => new Calendar(DateTime.Now);

        /// <summary>
        /// The locale is ignored here.
        /// </summary>
        public static Calendar GetInstance(Locale locale = null) => Instance;

        public int Get(CalendarField field) => field switch
        {
            CalendarField.Year => value.Year,
            CalendarField.Month => value.Month - 1,
            CalendarField.DayOfMonth => value.Day,
            CalendarField.HourOfDay => value.Hour,
            CalendarField.Minute => value.Minute,
            CalendarField.Second => value.Second,
            CalendarField.Millisecond => value.Millisecond,
            _ => throw new ArgumentOutOfRangeException(nameof(field)),
        };

        /// <summary>
        /// Milliseconds become 0 here, unlike Java, whose Set leaves the millisecond field as it
        /// was. Out-of-range values roll over, so month 12 gives January of the next year.
        /// </summary>
        public void Set(int year, int month, int date, int hourOfDay, int minute, int second)
            => value = new DateTime(year, 1, 1).AddMonths(month).AddDays(date - 1).AddHours(hourOfDay).AddMinutes(minute).AddSeconds(second);

        public void Set(CalendarField field, int amount)
        {
            if (field == CalendarField.Millisecond) value = value.AddMilliseconds(amount - value.Millisecond);
            else Set(field == CalendarField.Year ? amount : value.Year, field == CalendarField.Month ? amount : value.Month - 1,
                field == CalendarField.DayOfMonth ? amount : value.Day, field == CalendarField.HourOfDay ? amount : value.Hour,
                field == CalendarField.Minute ? amount : value.Minute, field == CalendarField.Second ? amount : value.Second);
        }

        public Calendar Clone() => new Calendar(value);

        /// <summary>
        /// Java's Calendar.toString lists all its fields; this gives only the date, hours and
        /// minutes.
        /// </summary>
        public override string ToString() => value.ToString("yyyy-MM-dd HH:mm");
    }
}
