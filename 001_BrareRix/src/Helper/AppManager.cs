using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;

namespace BrareRix.Helper
{
    /// <summary>
    /// Thin wrapper over App Center analytics and crash reporting, shared through a lazily created
    /// single instance.
    /// </summary>
    public class AppManager
    {
        private static AppManager mInstance = null;
        public static AppManager Instance
        {
            get
            {
                // The null check is not locked, so two threads reading Instance at first use could
                // each create an instance.
                if (mInstance == null)
                {
                    mInstance = new AppManager();
                }
                return mInstance;
            }
        }
        public void TrackEvent(string name, Dictionary<string, string> properties)
        {
            Analytics.TrackEvent(name, properties);
        }
        public void TrackError(string error)
        {
            // Wraps the text in an exception so it is reported like a caught error.
            Crashes.TrackError(new System.Exception(error));
        }
        public void TrackError(System.Exception ex)
        {
            Crashes.TrackError(ex);
        }
    }
}
