using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using BrareRix.Helper;
using BrareRix.Pages;
using MvvmCross.Droid.Platform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace BrareRix.Tests
{
    /// <summary>
    /// Starts the app as the example host does: a new Android device stand-in launches
    /// SplashScreen, which runs Setup, CoreApp and MainActivity, against the test run's API server.
    /// A test that drives the app first moves onto the device's main thread (ToMainThread), where
    /// the host runs its commands.
    /// </summary>
    public static class TestApp
    {
        /// <summary>Awaited, moves the test onto the main thread: what follows, and what each
        /// later await resumes with, runs there.</summary>
        public static MainThreadAwaiter ToMainThread() => default;

        public readonly struct MainThreadAwaiter : INotifyCompletion
        {
            public bool IsCompleted => Looper.MainLooper.IsCurrentThread;

            public MainThreadAwaiter GetAwaiter() => this;

            public void OnCompleted(Action continuation) => Looper.MainLooper.Post(continuation);

            public void GetResult()
            {
            }
        }

        public static AndroidDevice Start()
        {
            ApiServer.EnsureStarted();
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            MvxAndroidSetupSingleton.ClearSingleton();
            var device = new AndroidDevice();
            device.LaunchMain(typeof(Droid.Setup).Assembly);
            return device;
        }

        /// <summary>
        /// A new user signed in as LoginViewModel leaves one (tokens, email, password, scheme) with
        /// the PIN 1234, optionally with the bank's first provider linked; the app is started and
        /// the PIN entered, so the dashboard shows its summary. The account states that an earlier
        /// user left are dropped first, since the app keeps them per device. Returns the email.
        /// </summary>
        public static async Task<string> StartAtDashboard(bool linkAccounts = false)
        {
            AppSettings.SaveOfflineLinkedAccounts(new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, bool>>());
            var login = await ApiServer.SignInNewUser();
            var email = login.Authentication.UserName;
            AppSettings.YodleeAccount = email;
            AppSettings.YodleePassword = ApiServer.Password;
            AppSettings.UpdateScheme(login.SubscriptionScheme);
            AppSettings.SavePin(email, "1234");
            AppSettings.OnboardingDone = true;
            if (linkAccounts)
            {
                await ApiServer.LinkFirstProvider();
            }
            Start();
            EnterPin("1234");
            WaitUntil(() => CurrentPage is SummaryPage);
            return email;
        }

        /// <summary>
        /// Types the PIN into the PIN login page's entry, as the user does.
        /// </summary>
        public static void EnterPin(string pin)
        {
            ((StackLayout)((LoginWithPinPage)CurrentPage).Content).Children.OfType<Entry>().Single().Text = pin;
        }

        /// <summary>
        /// Waits for what the app does after a tap or a call to the API, running the main thread's
        /// work meanwhile, failing after ten seconds.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(10))
                {
                    throw new TimeoutException("The app did not get there; the page is " + CurrentPage?.GetType().Name);
                }
                if (!Looper.MainLooper.RunNext())
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Waits for a condition that asks the API server, yielding the main thread between asks,
        /// failing after ten seconds.
        /// </summary>
        public static async Task WaitUntil(Func<Task<bool>> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!await condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(10))
                {
                    throw new TimeoutException("The server did not get there; the page is " + CurrentPage?.GetType().Name);
                }
                await Task.Delay(50);
            }
        }

        public static DashBoardPage Dashboard => (DashBoardPage)((NavigationPage)Application.Current.MainPage).RootPage;

        public static string LastAlert => Xamarin.Forms.Platform.Android.FormsAlerts.Shown.Last().Message;

        /// <summary>
        /// The element's descendants of type T, in the order they stand.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> Find<T>(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => (child is T found ? new[] { found } : new T[0]).Concat(Find<T>(child)));

        /// <summary>
        /// The page on screen: the top modal, else the main page, through navigation and
        /// master-detail pages to the one shown.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var main = Application.Current.MainPage;
                var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                while (page is NavigationPage || page is MasterDetailPage)
                {
                    page = (page as NavigationPage)?.CurrentPage ?? ((MasterDetailPage)page).Detail;
                }
                return page;
            }
        }
    }
}
