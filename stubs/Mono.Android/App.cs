// Stand-in for Mono.Android's Android.App (not served here), a plain stand-in: activities and
// services get their lifecycle callbacks from the AndroidDevice (see AndroidDevice.cs), which
// also answers for Application.Context.
using System;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        private AndroidDevice mDevice;

        public Activity()
            : base(null)
        {
        }

        public string Title { get; set; }

        public Window Window { get; private set; }

        public bool IsFinishing { get; private set; }

        /// <summary>The layout resource id last set; nothing is drawn.</summary>
        public int ContentViewId { get; private set; }

        internal bool IsStarted { get; private set; }

        internal bool IsResumed { get; private set; }

        public void SetContentView(int layoutResID) => ContentViewId = layoutResID;

        /// <summary>The activity is paused, stopped and destroyed after the current callback.</summary>
        public virtual void Finish()
        {
            IsFinishing = true;
            mDevice?.Finish(this);
        }

        /// <summary>Sends the whole task to the background (its top activity pauses and stops).</summary>
        public bool MoveTaskToBack(bool nonRoot) => mDevice?.MoveTaskToBack() ?? false;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void Attach(AndroidDevice device, Context baseContext)
        {
            mDevice = device;
            AttachBaseContext(baseContext);
            Window = new Window(this);
            Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? GetType().Name;
        }

        internal void PerformCreate() => OnCreate(null);

        internal void PerformStart()
        {
            IsStarted = true;
            OnStart();
        }

        internal void PerformResume()
        {
            IsResumed = true;
            OnResume();
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }

        internal void PerformStop()
        {
            IsStarted = false;
            OnStop();
        }

        internal void PerformDestroy() => OnDestroy();
    }

    public class Application : ContextWrapper
    {
        public Application()
            : base(null)
        {
        }

        /// <summary>The application context of the AndroidDevice made last.</summary>
        public static Context Context { get; internal set; }
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        protected Service()
            : base(null)
        {
        }

        /// <summary>Called on every start; the same instance serves each start until it is destroyed.</summary>
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>Marks a service for the manifest; the device needs nothing from it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }
}
