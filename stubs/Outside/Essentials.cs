// Stand-in for Xamarin.Essentials (the members the core calls): the device's name and platform, its
// folders, the UI thread, and the intents to the SMS, mail and phone apps, shown as opened.
using System;
using System.IO;
using System.Threading.Tasks;
using StandIn;

namespace Xamarin.Essentials
{
    public enum DevicePlatform { Unknown, Android, iOS }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class VersionTracking
    {
        /// <summary>The installed app's version; the phone sets it from the app's manifest.</summary>
        public static string CurrentVersion { get; set; } = "0.0";
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Folder("cache");
        public static string AppDataDirectory => Folder("files");

        static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Phone.DataFolder, name)).FullName;
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Phone.MainThread(action);
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string[] recipients)
        {
            Body = body;
            Recipients = recipients;
        }

        public string Body { get; }
        public string[] Recipients { get; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Phone.Show("opened: smsto:" + string.Join(",", message.Recipients));
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            Phone.Show("opened: mailto:" + string.Join(",", to));
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Phone.Show("opened: tel:" + number);
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }
    }
}
