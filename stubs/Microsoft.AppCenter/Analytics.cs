// Stand-in for Microsoft.AppCenter.Analytics (not served here): events are kept in a public list
// (for tests) and printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public class TrackedEvent
    {
        public string Name { get; set; }
        public IDictionary<string, string> Properties { get; set; }
    }

    public class Analytics
    {
        private static readonly object mLock = new object();

        public static List<TrackedEvent> Events { get; } = new List<TrackedEvent>();

        /// <summary>
        /// Keeps and prints each event as given, unlike App Center, which sends it and trims
        /// overlong names and extra properties.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var copy = properties == null ? null : new Dictionary<string, string>(properties);
            lock (mLock)
            {
                Events.Add(new TrackedEvent { Name = name, Properties = copy });
            }
            var text = copy == null ? string.Empty : " " + string.Join(", ", copy.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("[AppCenter] Analytics.TrackEvent: " + name + text);
        }
    }
}
