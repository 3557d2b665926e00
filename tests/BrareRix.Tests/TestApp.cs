using System.Linq;
using Android.App;
using MvvmCross.Droid.Platform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace BrareRix.Tests
{
    /// <summary>
    /// Starts the app as the example host does: a new Android device stand-in launches
    /// SplashScreen, which runs Setup, CoreApp and MainActivity, against the test run's API server.
    /// </summary>
    public static class TestApp
    {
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
