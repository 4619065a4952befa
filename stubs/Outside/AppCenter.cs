// Stand-in for Microsoft.AppCenter Analytics and Crashes: events and errors are written to the log.
using System;
using System.Collections.Generic;
using System.Diagnostics;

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
