// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// (packages not served here): events and errors go to System.Diagnostics.Trace, tagged with the
// user id; nothing is recorded remotely.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static string UserId { get; private set; } = "";

        /// <summary>
        /// An empty id clears the user.
        /// </summary>
        public static void SetUserId(string userId) => UserId = userId ?? "";

        internal static void Record(string kind, string text, IDictionary<string, string> properties)
            => Trace.WriteLine($"AppCenter {kind} (user '{UserId}'): {text}"
                + string.Concat((properties ?? new Dictionary<string, string>()).Select(p => $"; {p.Key}={p.Value}")));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
            => AppCenter.Record("event", name, properties);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
            => AppCenter.Record("error", exception.ToString(), properties);
    }
}
