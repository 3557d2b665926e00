// Stand-in for Microsoft.AppCenter.Crashes (not served here): errors are kept in a public list
// (for tests) and printed.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public class TrackedError
    {
        public Exception Exception { get; set; }
        public IDictionary<string, string> Properties { get; set; }
    }

    public class Crashes
    {
        private static readonly object mLock = new object();

        public static List<TrackedError> Errors { get; } = new List<TrackedError>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (mLock)
            {
                Errors.Add(new TrackedError { Exception = exception, Properties = properties });
            }
            Console.WriteLine("[AppCenter] Crashes.TrackError: " + exception);
        }
    }
}
