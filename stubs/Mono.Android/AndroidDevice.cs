// Stand-in for the Android device itself (not served here), a plain stand-in that a host or test
// drives: it starts activities by type, runs the starts, finishes and service starts/stops that
// the code asks for on the main thread (Looper.MainLooper) after the current callback, as
// Android's main loop does, records every intent started, and answers PackageManager from the
// app's AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Flurl.Http;

namespace Android.App
{
    public class AndroidDevice
    {
        private readonly object mGate = new object();
        private readonly Queue<Action> mPending = new Queue<Action>();
        private readonly List<Activity> mActivities = new List<Activity>();
        private readonly Dictionary<Type, Service> mServices = new Dictionary<Type, Service>();
        private readonly List<Intent> mIntents = new List<Intent>();
        private readonly DeviceContext mContext;
        private bool mBusy;
        private bool mInBackground;
        private int mStartId;

        /// <summary>Reads package, versionName and versionCode from the manifest; null means the
        /// AndroidManifest.xml next to the running program. The device becomes Application.Context,
        /// and its HTTP handler (AndroidClientHandler) the app's.</summary>
        public AndroidDevice(string manifestPath = null)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(manifestPath ?? Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            mContext = new DeviceContext(this, new PackageManager(new PackageInfo
            {
                PackageName = (string)manifest.Attribute("package"),
                VersionName = (string)manifest.Attribute(android + "versionName"),
                VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? 0
            }));
            mContext.Application.AttachBaseContext(mContext);
            Application.Context = mContext.Application;
            Current = this;
            FlurlHttp.Configure(settings => settings.HttpClientFactory = new Xamarin.Android.Net.AndroidHttpClientFactory());
        }

        /// <summary>The device made last.</summary>
        public static AndroidDevice Current { get; private set; }

        /// <summary>URI schemes that some installed app handles; an action intent for any other
        /// throws ActivityNotFoundException.</summary>
        public ISet<string> HandledSchemes { get; } = new HashSet<string> { "http", "https", "market" };

        public Context ApplicationContext => mContext.Application;

        /// <summary>The back stack, bottom first.</summary>
        public IReadOnlyList<Activity> Activities => Locked(() => mActivities.ToList());

        public Activity TopActivity => Locked(() => mActivities.LastOrDefault());

        public IReadOnlyList<Service> Services => Locked(() => mServices.Values.ToList());

        /// <summary>Every intent that StartActivity took, in order: activities, URLs and actions.</summary>
        public IReadOnlyList<Intent> Intents => Locked(() => mIntents.ToList());

        public bool InBackground => Locked(() => mInBackground);

        /// <summary>Starts the activity as the launcher does and runs everything that follows
        /// from it; returns the new instance, even when it has finished since (null when called
        /// from inside a callback, which leaves the start queued until that callback returns).</summary>
        public Activity Launch(Type activityType)
        {
            var intent = new Intent(mContext.Application, activityType).SetFlags(ActivityFlags.NewTask);
            mContext.StartActivity(intent);
            return intent.Started as Activity;
        }

        /// <summary>Launches the assembly's activity marked [Activity(MainLauncher = true)].</summary>
        public Activity LaunchMain(Assembly appAssembly) =>
            Launch(appAssembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));

        /// <summary>Home button: the top activity pauses and stops; false when nothing runs.</summary>
        public bool MoveTaskToBack()
        {
            if (TopActivity == null)
            {
                return false;
            }

            Post(() =>
            {
                Locked(() => mInBackground = true);
                Hide(TopActivity);
            });
            return true;
        }

        /// <summary>Back from the background: the top activity starts and resumes again.</summary>
        public void BringToFront() => Post(() =>
        {
            Locked(() => mInBackground = false);
            Show(TopActivity);
        });

        internal void Finish(Activity activity) => Post(() =>
        {
            var wasTop = Locked(() => mActivities.LastOrDefault() == activity);
            if (Locked(() => mActivities.Contains(activity)))
            {
                Destroy(activity);
                if (wasTop && !InBackground)
                {
                    Show(TopActivity);
                }
            }
        });

        private void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                var scheme = intent.Data?.Scheme;
                if (scheme == null || !HandledSchemes.Contains(scheme))
                {
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                }

                Locked(() => mIntents.Add(intent));
                Console.WriteLine("[Android] Intent " + intent.Action + " " + intent.Data);
                return;
            }

            if (!typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                throw new ActivityNotFoundException("Not an activity: " + intent);
            }

            Locked(() => mIntents.Add(intent));
            Post(() => Start(intent));
        }

        private void Start(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Attach(this, mContext);
            intent.Started = activity;
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                Activities.SkipWhile(a => a.GetType() != intent.ComponentType).Reverse().ToList().ForEach(Destroy);
            }

            var previous = TopActivity;
            if (previous?.IsResumed == true)
            {
                previous.PerformPause();
            }

            Locked(() =>
            {
                mActivities.Add(activity);
                mInBackground = false;
            });
            Console.WriteLine("[Android] Activity " + activity.GetType().Name);
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                Show(activity);
            }

            if (previous != null)
            {
                Hide(previous);
            }
        }

        private ComponentName StartService(Intent intent)
        {
            Post(() =>
            {
                var service = Locked(() => mServices.TryGetValue(intent.ComponentType, out var running) ? running : null);
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(intent.ComponentType);
                    service.AttachBaseContext(mContext);
                    Locked(() => mServices[intent.ComponentType] = service);
                    Console.WriteLine("[Android] Service " + intent.ComponentType.Name + " created");
                }

                service.OnStartCommand(intent, 0, Interlocked.Increment(ref mStartId));
            });
            return intent.Component;
        }

        private bool StopService(Intent intent)
        {
            var running = Locked(() => mServices.ContainsKey(intent.ComponentType));
            Post(() =>
            {
                var service = Locked(() => mServices.TryGetValue(intent.ComponentType, out var found) && mServices.Remove(intent.ComponentType) ? found : null);
                if (service != null)
                {
                    Console.WriteLine("[Android] Service " + intent.ComponentType.Name + " destroyed");
                    service.OnDestroy();
                }
            });
            return running;
        }

        private static void Show(Activity activity)
        {
            if (activity != null && !activity.IsStarted)
            {
                activity.PerformStart();
            }

            if (activity != null && !activity.IsResumed)
            {
                activity.PerformResume();
            }
        }

        private static void Hide(Activity activity)
        {
            if (activity?.IsResumed == true)
            {
                activity.PerformPause();
            }

            if (activity?.IsStarted == true)
            {
                activity.PerformStop();
            }
        }

        private void Destroy(Activity activity)
        {
            Hide(activity);
            Locked(() => mActivities.Remove(activity));
            activity.PerformDestroy();
        }

        /// <summary>Runs action on the main thread after the callback in progress, or now when none
        /// is; called from another thread, it waits until the main thread has run it.</summary>
        private void Post(Action action)
        {
            if (!Looper.MainLooper.IsCurrentThread)
            {
                Looper.MainLooper.Send(() => Post(action));
                return;
            }

            lock (mGate)
            {
                mPending.Enqueue(action);
                if (mBusy)
                {
                    return;
                }

                mBusy = true;
            }

            while (true)
            {
                Action next;
                lock (mGate)
                {
                    if (mPending.Count == 0)
                    {
                        mBusy = false;
                        return;
                    }

                    next = mPending.Dequeue();
                }

                try
                {
                    next();
                }
                catch
                {
                    Locked(() => mBusy = false);
                    throw;
                }
            }
        }

        private void Locked(Action change)
        {
            lock (mGate)
            {
                change();
            }
        }

        private T Locked<T>(Func<T> read)
        {
            lock (mGate)
            {
                return read();
            }
        }

        /// <summary>The base context of every activity, service and the application.</summary>
        private sealed class DeviceContext : Context
        {
            private readonly AndroidDevice mDevice;

            public DeviceContext(AndroidDevice device, PackageManager packageManager)
            {
                mDevice = device;
                PackageManager = packageManager;
            }

            public Application Application { get; } = new Application();

            public override Context ApplicationContext => Application;

            public override PackageManager PackageManager { get; }

            public override string PackageName => PackageManager.PackageName;

            public override void StartActivity(Intent intent) => mDevice.StartActivity(intent);

            public override ComponentName StartService(Intent service) => mDevice.StartService(service);

            public override bool StopService(Intent service) => mDevice.StopService(service);
        }
    }
}
