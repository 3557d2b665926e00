using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BrareRix.Services
{
    /// <summary>
    /// Collects the periodic tasks and asks the platform to run them in its long-running
    /// background service.
    /// </summary>
    public static class BackgroundAggregatorService
    {
        private static readonly List<Func<IPeriodicTask>> mSchedules = new List<Func<IPeriodicTask>>();

        public static void Add(Func<IPeriodicTask> schedule)
        {
            lock (mSchedules)
            {
                mSchedules.Add(schedule);
            }
        }

        public static void StartBackgroundService()
        {
            MessagingCenter.Send(new StartLongRunningTask(), nameof(StartLongRunningTask));
        }

        /// <summary>
        /// A new instance of every added task, for the background service to run.
        /// </summary>
        public static List<IPeriodicTask> CreateTasks()
        {
            lock (mSchedules)
            {
                return mSchedules.Select(schedule => schedule()).ToList();
            }
        }
    }

    public class StartLongRunningTask
    {
    }

    public class StopLongRunningTask
    {
    }
}
