/*
 * Sets up the app's lifecycle: it registers the license and builds the UI, then on start wires App
 * Center push handling, analytics and crash reporting. It tracks connectivity in AppSettings and
 * starts the background service. The sleep and resume hooks share AppSettings.AppIsBackground:
 * OnSleep sets it, and OnResume reads it to decide whether to show the PIN login page. The
 * connectivity handler is detached on sleep and attached again on resume, so it stays attached
 * once at most.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Forms.Platform;
using MvvmCross.Platform;
using Flurl.Http;
using Newtonsoft.Json;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Push;
using BrareRix.Helper;
using BrareRix.Pages;
using BrareRix.ViewModels;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BrareRix.Commands;
using BrareRix.Services;

namespace BrareRix
{
    public partial class App : MvxFormsApplication
    {
        public static string AppName = "Reality App";
        public App()
        {
            // The license is registered before InitializeComponent so that Syncfusion controls
            // created from XAML find it.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();
        }

        /// <summary>
        /// This is async void, so nothing awaits it; any exception thrown in the body is caught
        /// below and sent to App Center Crashes.
        /// </summary>
        protected override async void OnStart()
        {
            try
            {
                // The push handler is attached before AppCenter.Start so that it is in place when
                // Push begins delivering. It is skipped when App Center is already configured.
                if (!AppCenter.Configured)
                {
                    Push.PushNotificationReceived += (sender, e) =>
                    {
                        String message = "Push notification received:\n\tNotification title: " + e.Title + "\n\tMessage: " + e.Message;

                        // Add the notification message and title to the message
                        if (e.CustomData != null)
                        {
                            message += "\n\tCustom data:\n";
                            foreach (var key in e.CustomData.Keys)
                            {
                                message += "\t\t" + key + " : " + e.CustomData[key] + "\n";
                            }

                            // A missing "entity" key gives null, and IsNullOrEmpty then skips both
                            // branches.
                            var entity = e.CustomData.ContainsKey("entity") ? e.CustomData["entity"] : null;

                            if (!string.IsNullOrEmpty(entity))
                            {
                                // Both "id" and "percentage" must be present and numeric, or
                                // Convert throws. For example, entity=dream, id="42",
                                // percentage="75" stores dream id 42 and marks {75.0: 42} as
                                // notified.
                                if (entity == "dream")
                                {
                                    AppSettings.SetPushDreamId(Convert.ToInt32(e.CustomData["id"]));
                                    AppManager.Instance.MarkDreamsNotified(new MarkDreamsNotifiedCommand()
                                    {
                                        NotifiedDreams = new Dictionary<double, int>() { { Convert.ToDouble(e.CustomData["percentage"]), Convert.ToInt32(e.CustomData["id"]) } }
                                    });
                                }
                                // Budget ids are kept as strings, unlike dream ids, which are
                                // parsed to int.
                                if (entity == "budget")
                                {
                                    AppSettings.SetPushBudgetId(e.CustomData["id"]);
                                    AppManager.Instance.MarkBudgetsNotified(new MarkBudgetNotifiedCommand()
                                    {
                                        NotifiedBudgets = new Dictionary<double, string>() { { Convert.ToDouble(e.CustomData["percentage"]), e.CustomData["id"] } }
                                    });
                                }
                            }
                        }
                    };
                }

                // One App Center secret string carries both platform keys, in the form
                // "android=…;ios=…".
                AppCenter.Start(string.Format("android={0};ios={1}", AppConstants.AppCenterAndroidKey, AppConstants.AppCenteriOSKey), typeof(Analytics), typeof(Crashes), typeof(Push));

                // Set installation Id for AppCenter
                SetAppCenterDeviceId();

                // An initial snapshot, so that ConnectivityChanged has an old status to compare
                // against.
                AppSettings.IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
                Connectivity.ConnectivityChanged += ConnectivityChanged;

                AppSettings.AppIsBackground = true;

                StartBackgroundService();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            Connectivity.ConnectivityChanged -= ConnectivityChanged;
            // When AppSettings.ShowingIAP is true, the flag becomes false, so the next OnResume
            // skips the PIN prompt.
            AppSettings.AppIsBackground = !AppSettings.ShowingIAP;
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            AppSettings.IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            // The status is re-read first because changes that happened while asleep were not
            // observed.
            Connectivity.ConnectivityChanged += ConnectivityChanged;

            // The flag is true only if OnStart or OnSleep set it since the last resume.
            if (AppSettings.AppIsBackground)
            {
                ShowPinIfNeeded();
            }

            AppSettings.AppIsBackground = false;

            // Check Background Services
            if (Device.RuntimePlatform == "iOS")
            {
                // Background services are restarted on resume only on iOS.
                StartBackgroundService();
            }
        }

        /// <summary>
        /// The alert shows only on a change from connected to offline. A second offline event finds
        /// oldStatus already false and stays silent.
        /// </summary>
        private async void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var oldStatus =  AppSettings.IsConnected;
            AppSettings.IsConnected = e.NetworkAccess == NetworkAccess.Internet;
            if (oldStatus && e.NetworkAccess != NetworkAccess.Internet)
            {
                // If there is no current application or main page, no alert is shown.
                var alert = Application.Current?.MainPage?.DisplayAlert("Offline", "Uh Oh, It looks like you have gone offline. Please check your internet connection.", "OK");
                if (alert != null)
                {
                    await alert;
                }
            }
        }

        private async void ShowPinIfNeeded()
        {
            try
            {
                // The PIN page is shown only for a signed-in user who has a PIN saved for
                // AppSettings.YodleeAccount.
                if (!string.IsNullOrEmpty(AppSettings.AccessToken) && AppSettings.PinExists(AppSettings.YodleeAccount))
                {
                    var navService = Mvx.Resolve<IMvxNavigationService>();

                    if (navService != null)
                    {
                        // Check if already on the LoginWithPin page
                        var currentPage = Application.Current.MainPage;

                        // When the main page is a NavigationPage, the visible page is its current
                        // page.
                        if (Application.Current.MainPage is NavigationPage nav)
                        {
                            currentPage = nav.CurrentPage;
                        }

                        // Returning here stops a second PIN page from stacking on top of the
                        // first.
                        if (currentPage is LoginWithPinPage)
                        {
                            // DO NOT Navigate, aleady on PIN Login page
                            return;
                        }

                       await navService.Navigate<LoginWithPinViewModel, bool>(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        

        /// <summary>
        /// Called from OnStart and from OnResume on iOS. It registers a factory for a
        /// BackgroundTriggerService built with 60, then starts the aggregator.
        /// </summary>
        static void StartBackgroundService()
        {
            // Add the BackgroundServices we need to check at regular intervals
            BackgroundAggregatorService.Add(() => new BackgroundTriggerService(60));
            BackgroundAggregatorService.StartBackgroundService();
        }

        private async void SetAppCenterDeviceId()
        {
            // Because this is async void and not awaited, DeviceId is filled in only once App
            // Center returns the install id.
            AppSettings.DeviceId = (await AppCenter.GetInstallIdAsync()).ToString(); 
        }
    }
}
