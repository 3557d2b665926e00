using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using BrareRix.Services;

namespace BrareRix.Droid.Services
{
    /// <summary>
    /// Runs every task of BackgroundAggregatorService, each at its own Interval, from its start
    /// until the service is destroyed. A start while the tasks run starts nothing more.
    /// </summary>
    [Service]
    public class RealityBackgroundService : Service
    {
        private CancellationTokenSource mCancellation;

        public override IBinder OnBind(Intent intent)
        {
            // Started only, never bound.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (mCancellation == null)
            {
                mCancellation = new CancellationTokenSource();
                var token = mCancellation.Token;
                foreach (var task in BackgroundAggregatorService.CreateTasks())
                {
                    Task.Run(() => Run(task, token));
                }
            }

            // Sticky: Android restarts the service if it kills the process.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            mCancellation?.Cancel();
            mCancellation = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Runs at once, then after each Interval. A run that throws is reported; whatever a run
        /// answers, the next one still comes.
        /// </summary>
        private static async Task Run(IPeriodicTask task, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await task.StartJob();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                try
                {
                    await Task.Delay(task.Interval, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }
}
