// Stand-in for Microsoft.AppCenter (the start, Analytics, Crashes and Push): events and errors are
// written to the log; the install id, by which the push service addresses a phone, is made the
// first time it is asked for and kept in the phone's data folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) => Trace.WriteLine("appcenter started: " + string.Join(", ", Array.ConvertAll(services, s => s.Name)));

        public static Task<Guid?> GetInstallIdAsync()
        {
            var path = Path.Combine(StandIn.Phone.DataFolder, "appcenter-install-id");
            if (!File.Exists(path))
                File.WriteAllText(path, Guid.NewGuid().ToString());
            return Task.FromResult<Guid?>(Guid.Parse(File.ReadAllText(path)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) => Trace.WriteLine("event: " + name);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) => Trace.WriteLine("error: " + exception);
    }
}

namespace Microsoft.AppCenter.Push
{
    public static class Push { }
}
