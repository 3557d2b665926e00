// Stand-in for Mono.Android's Android.Views and Android.Views.InputMethods (not served here), a
// plain stand-in: an activity's window has a decor view with a window token; no soft keyboard is
// ever shown.
using System;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        public Context Context { get; }

        /// <summary>Null until the view is in a window (an activity's decor view is).</summary>
        public IBinder WindowToken { get; internal set; }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new View(context) { WindowToken = new Token() };
        }

        public View DecorView { get; }

        private sealed class Token : Java.Lang.Object, IBinder
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        private InputMethodManager()
        {
        }

        public static InputMethodManager FromContext(Context context) =>
            context == null ? throw new ArgumentNullException(nameof(context)) : new InputMethodManager();

        /// <summary>No keyboard is up here, so nothing is hidden: false, as Android answers then.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
