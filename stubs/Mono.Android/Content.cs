// Stand-in for Mono.Android's Android.Content (not served here), a plain stand-in: contexts hand
// every start and stop to the AndroidDevice they are attached to; intents only carry data.
using System;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public abstract Context ApplicationContext { get; }

        public abstract PackageManager PackageManager { get; }

        public abstract string PackageName { get; }

        /// <summary>An explicit intent starts its activity after the current callback; an action
        /// intent is resolved at once and throws ActivityNotFoundException when nothing handles it.</summary>
        public abstract void StartActivity(Intent intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>The service is created (once) and started after the current callback.</summary>
        public abstract ComponentName StartService(Intent service);

        /// <summary>True when the service was running or asked for; it is destroyed after the current callback.</summary>
        public abstract bool StopService(Intent service);
    }

    public class ContextWrapper : Context
    {
        private Context mBase;

        public ContextWrapper(Context @base)
        {
            mBase = @base;
        }

        public Context BaseContext => mBase;

        public override Context ApplicationContext => Base.ApplicationContext;

        public override PackageManager PackageManager => Base.PackageManager;

        public override string PackageName => Base.PackageName;

        private Context Base => mBase ?? throw new InvalidOperationException(GetType().Name + " is not attached to a device yet");

        public override void StartActivity(Intent intent) => Base.StartActivity(intent);

        public override ComponentName StartService(Intent service) => Base.StartService(service);

        public override bool StopService(Intent service) => Base.StopService(service);

        internal void AttachBaseContext(Context @base) => mBase = @base;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type ?? throw new ArgumentNullException(nameof(type));
            Component = new ComponentName(packageContext.PackageName, type.FullName);
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public ComponentName Component { get; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The activity or service class of an explicit intent.</summary>
        internal Type ComponentType { get; }

        /// <summary>The activity that the device made for this intent.</summary>
        internal object Started { get; set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString() => "Intent {" + (Action == null ? "" : " act=" + Action) + (Data == null ? "" : " dat=" + Data)
            + (Component == null ? "" : " cmp=" + Component.ClassName) + (Flags == 0 ? "" : " flg=0x" + ((int)Flags).ToString("x")) + " }";
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>No flag is read here.</summary>
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }

        public int VersionCode { get; internal set; }
    }

    /// <summary>Knows the one installed package: the manifest the device was given.</summary>
    public class PackageManager : Java.Lang.Object
    {
        private readonly PackageInfo mPackage;

        internal PackageManager(PackageInfo package)
        {
            mPackage = package;
        }

        internal string PackageName => mPackage.PackageName;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == mPackage.PackageName ? mPackage : throw new NameNotFoundException(packageName);

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }
}
