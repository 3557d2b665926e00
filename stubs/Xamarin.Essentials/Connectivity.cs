// Stand-in for Xamarin.Essentials Connectivity (not served here; the package's netstandard build
// only throws). NetworkAccess comes from this machine's network state (Internet or None) unless
// SetNetworkAccess has overridden it. SetNetworkAccess always raises ConnectivityChanged; the
// machine's own changes (NetworkChange.NetworkAvailabilityChanged) raise it when the state differs.
using System;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static readonly object mLock = new object();
        private static NetworkAccess? mOverride;
        private static NetworkAccess mLastReported = MachineAccess();
        private static EventHandler<ConnectivityChangedEventArgs> mConnectivityChanged;

        public static NetworkAccess NetworkAccess => mOverride ?? MachineAccess();

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (mLock)
                {
                    if (mConnectivityChanged == null)
                    {
                        Watch(true);
                    }
                    mConnectivityChanged += value;
                }
            }
            remove
            {
                lock (mLock)
                {
                    mConnectivityChanged -= value;
                    if (mConnectivityChanged == null)
                    {
                        Watch(false);
                    }
                }
            }
        }

        /// <summary>Overrides the machine's state (tests and hosts use it to go offline) and raises ConnectivityChanged.</summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            mOverride = access;
            Report(true);
        }

        private static void Watch(bool on)
        {
            try
            {
                if (on)
                {
                    NetworkChange.NetworkAvailabilityChanged += OnMachineChanged;
                }
                else
                {
                    NetworkChange.NetworkAvailabilityChanged -= OnMachineChanged;
                }
            }
            catch (Exception)
            {
                // No change notifications on this platform; SetNetworkAccess still works.
            }
        }

        private static void OnMachineChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (mOverride == null)
            {
                Report(false);
            }
        }

        private static void Report(bool always)
        {
            EventHandler<ConnectivityChangedEventArgs> handler;
            var access = NetworkAccess;
            lock (mLock)
            {
                if (access == mLastReported && !always)
                {
                    return;
                }
                mLastReported = access;
                handler = mConnectivityChanged;
            }
            handler?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }

        private static NetworkAccess MachineAccess()
        {
            try
            {
                // Xamarin.Essentials on Android reads the device's connections and can also report
                // Local or ConstrainedInternet; this stub only gives Internet or None, or Unknown
                // when the check throws.
                return NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
            }
            catch (Exception)
            {
                return NetworkAccess.Unknown;
            }
        }
    }
}
