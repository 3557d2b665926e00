using System;
using System.Threading.Tasks;
using BrareRix.Helper;
using Xamarin.Essentials;

namespace BrareRix.Services
{
    /// <summary>
    /// Checks the network every interval (in seconds) and keeps AppSettings.IsConnected in step,
    /// also while the app is in the background and no connectivity event reaches it.
    /// </summary>
    public class BackgroundTriggerService : IPeriodicTask
    {
        public BackgroundTriggerService(int seconds)
        {
            Interval = TimeSpan.FromSeconds(seconds);
        }

        public TimeSpan Interval { get; }

        public Task<bool> StartJob()
        {
            AppSettings.IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            return Task.FromResult(true);
        }
    }
}
