/*
 * Runs the settings screen, subscriptions and app-wide events (push messages, version checks,
 * connectivity and the background service) on an emulated Android device. The helpers at the top
 * open Settings or the subscriptions list, buy a subscription through the repository instead of
 * the store, read the URIs the app asked the device to open, and call the API directly for data
 * the app neither reads nor sends. Tests check three kinds of result: FormsAlerts for prompts,
 * with answers queued before the call that prompts; Opened for pages handed to the device; and the
 * server or AppSettings for what was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using BrareRix.Commands;
using BrareRix.Droid.Services;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels;
using Microsoft.AppCenter.Push;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace BrareRix.Tests
{
    public class SettingsAndAppEventsTests
    {
        /// <summary>
        /// Only intents that carry data are kept, as strings in the order they were raised, so a
        /// test can check that a page was opened, which one, and how many times.
        /// </summary>
        private static string[] Opened => AndroidDevice.Current.Intents.Where(i => i.Data != null).Select(i => i.Data.ToString()).ToArray();

        /// <summary>Settings from the menu, once the menu has the profile whose email Settings reads.</summary>
        private static async Task<(string Email, SettingsViewModel Settings)> OpenSettings()
        {
            var email = await TestApp.StartAtDashboard();
            // Settings is only opened once the menu has the profile's email, and alerts are
            // cleared so the test sees only those Settings raises.
            TestApp.WaitUntil(() => ((MenuPage)TestApp.Dashboard.Master).ViewModel.Email != null);
            FormsAlerts.Clear();
            await TestApp.Dashboard.ViewModel.SettingsCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is SettingsPage);
            return (email, ((SettingsPage)TestApp.CurrentPage).ViewModel);
        }

        private static async Task<RealitySubscriptionItemViewModel> OpenSubscriptions()
        {
            await TestApp.Dashboard.ViewModel.GoToAvailableSubscriptionsCommand.ExecuteAsync();
            // The list is null until the store's products have loaded; exactly one product is
            // expected.
            TestApp.WaitUntil(() => (TestApp.CurrentPage as AvailableSubscriptionsPage)?.ViewModel.RealitySubscriptions != null);
            return Assert.Single(((AvailableSubscriptionsPage)TestApp.CurrentPage).ViewModel.RealitySubscriptions);
        }

        private static async Task<Subscription> Buy() => (await new SubscriptionRepository().PurchaseSubscriptionAsync(new PurchaseSubscriptionCommand
            { Name = "reality_monthly", ProductId = "reality_monthly", StartedOn = DateTime.UtcNow, PayLoad = "{}", AllowRePurchase = true })).Succeeded().Subscription;

        /// <summary>A call to the API stand-in for what the app itself does not read or send.</summary>
        private static async Task<JsonNode> Api(HttpMethod method, string path, string token, object body = null)
        {
            using var http = new HttpClient();
            // The path is added to the server's base URL, and a body is only sent as JSON when one
            // is given.
            var request = new HttpRequestMessage(method, ApiServer.BaseUrl + path) { Content = body == null ? null : JsonContent.Create(body) };
            request.Headers.Authorization = new("Bearer", token);
            // The response body is parsed as JSON without checking the status code.
            return JsonNode.Parse(await (await http.SendAsync(request)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SettingsShowTheUserAndStoreTheChosenLocale()
        {
            await TestApp.ToMainThread();
            var (email, settings) = await OpenSettings();
            var page = (SettingsPage)TestApp.CurrentPage;
            // Superset checks that these four values appear among the page's label texts; other
            // labels may also be present.
            Assert.Superset(new HashSet<string> { email, "Free", "2 accounts, 2 budgets", "1.0.0" }, TestApp.Find<Label>(page).Select(l => l.Text).ToHashSet());

            // Choosing a locale in the picker stores it right away, with no save step.
            TestApp.Find<Picker>(page).Single().SelectedItem = settings.Locales.Single(l => l.Value == "en_AU");
            Assert.Equal("en_AU", AppSettings.Locale);
        }

        [Fact]
        public async Task SettingsOpenTheLegalPagesAndTheSecuritySummaryWithoutContinue()
        {
            await TestApp.ToMainThread();
            var settings = (await OpenSettings()).Settings;
            await settings.OpenTermsCommand.ExecuteAsync();
            await settings.OpenPrivacyCommand.ExecuteAsync();
            // Terms, then privacy: each command opens one page through the device, in that order.
            Assert.Equal(new[] { AppConstants.TermsOfServiceUrl, AppConstants.PrivacyPolicyUrl }, Opened);

            settings.ShowSecurityPopupCommand.Execute();
            var summary = Assert.IsType<SecuritySummaryModalPage>(TestApp.CurrentPage);
            // Opened from Settings, the security summary hides its Continue button.
            Assert.False(TestApp.Find<Button>(summary).Single(b => b.Text == "Continue").IsVisible);
        }

        [Fact]
        public async Task ChangePinNeedsTwoMatchingEntriesThenOnlyTheNewPinSignsIn()
        {
            await TestApp.ToMainThread();
            await (await OpenSettings()).Settings.ChangePinCommand.ExecuteAsync();
            var change = Assert.IsType<ChangePinPage>(TestApp.CurrentPage);
            var entries = TestApp.Find<Entry>(change).ToList();
            entries[0].Text = "5678";
            entries[1].Text = "5679";
            await change.ViewModel.SaveCommand.ExecuteAsync();
            // Two different entries are rejected with an alert, and the PIN is not changed.
            Assert.Equal("Pin do not match", TestApp.LastAlert);

            entries[1].Text = "5678";
            await change.ViewModel.SaveCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is SettingsPage);
            // Restarting shows the PIN screen, where the old PIN now fails and the alert counts
            // the attempts left.
            TestApp.Start();
            TestApp.EnterPin("1234");
            Assert.Contains("3 attempts left", TestApp.LastAlert);
            TestApp.EnterPin("5678");
            TestApp.WaitUntil(() => TestApp.CurrentPage is SummaryPage);
        }

        [Fact]
        public async Task DeleteAccountOnceConfirmedRemovesTheAccountAndThePin()
        {
            await TestApp.ToMainThread();
            var (email, settings) = await OpenSettings();
            // The queued "Close" answers the confirmation, so the first call deletes nothing and
            // the PIN is still stored.
            FormsAlerts.Answers.Enqueue("Close");
            await settings.DeleteAccountCommand.ExecuteAsync();
            Assert.True(AppSettings.PinExists(email));

            // With no answer queued this time, the call goes through: the app returns to login,
            // the stored PIN is removed and the server refuses the old credentials.
            await settings.DeleteAccountCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is LoginPage);
            Assert.False(AppSettings.PinExists(email));
            Assert.False((await new AccountRepository().Login(email, ApiServer.Password, LoginAction.NoAction)).IsSuccess);
        }

        [Fact]
        public async Task SubscriptionsOfferTheStoresProductAndAnUnpaidPurchaseRecordsNothing()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            var product = await OpenSubscriptions();
            Assert.Equal(("reality_monthly", "Buy /month"), (product.ProductId, product.ActionLabel));

            FormsAlerts.Clear();
            await product.PurchaseSubscriptionCommand.ExecuteAsync();
            // A purchase the store does not complete shows two alerts and saves a subscription
            // neither on the server nor locally.
            Assert.Equal(new[] { "Confirm to start your subscription", "The store did not complete the purchase" }, FormsAlerts.Shown.Select(a => a.Message));
            Assert.Empty((await new SubscriptionRepository().GetSubscriptionsAsync(SubscriptionStateType.All)).Subscriptions);
            Assert.Null(AppSettings.GetSubscriptions(true));
        }

        [Fact]
        public async Task CancellingAStoreSubscriptionOpensTheStoresSubscriptionsPage()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            await Buy();
            var product = await OpenSubscriptions();
            // The label only turns to Cancel once the list has picked up the subscription bought
            // through the repository.
            TestApp.WaitUntil(() => product.ActionLabel == "Cancel");

            // With an active subscription the same command does not buy again; it opens the
            // store's subscriptions page.
            await product.PurchaseSubscriptionCommand.ExecuteAsync();
            Assert.Equal(new[] { "https://play.google.com/store/account/subscriptions" }, Opened);
        }

        [Fact]
        public async Task SyncSubscriptionStoresTheSubscriptionsAsTheServerHasThem()
        {
            await TestApp.ToMainThread();
            await ApiServer.SignInNewUser();
            TestApp.Start();
            // Runs a sync and returns the single subscription stored for the signed-in user, or
            // null if none is stored.
            async Task<Subscription> Synced() { await AppManager.Instance.SyncSubscription(); return AppSettings.GetSubscriptions(true)?.Single(); }
            AppSettings.SaveSubscriptions("someone", new List<Subscription> { new Subscription { Name = "Old", ProductId = "old" } });
            // A list saved under another user name is not what the sync returns while the server
            // has nothing for this user.
            Assert.Null(await Synced());

            var bought = await Buy();
            var stored = await Synced();
            Assert.Equal((bought.SubscriptionId, SubscriptionStateType.Active), (stored.SubscriptionId, stored.State));
            (await new SubscriptionRepository().CancelSubscriptionAsync(new CancelSubscriptionCommand { SubscriptionId = bought.SubscriptionId })).Succeeded();
            // After the cancel on the server, the next sync stores the same subscription as
            // Cancelled.
            Assert.Equal(SubscriptionStateType.Cancelled, (await Synced()).State);
        }

        [Fact]
        public async Task FeedbackShowsTheFormAddressInItsWebView()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            TestApp.Dashboard.ViewModel.FeedbackCommand.Execute();
            var feedback = Assert.IsType<FeedbackModalPage>(TestApp.CurrentPage);
            // The feedback page's WebView is given the form's address as a URL source.
            Assert.Equal("https://forms.example/feedback", Assert.IsType<UrlWebViewSource>(feedback.FindByName<WebView>("webView").Source).Url);
        }

        [Fact]
        public async Task RateUsOpensTheStoreOnlyWhenChosen()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            // Answering "May be later" opens nothing; answering "Rate us" opens the app's store
            // page exactly once.
            FormsAlerts.Answers.Enqueue("May be later");
            await TestApp.Dashboard.ViewModel.RateUsCommand.ExecuteAsync();
            Assert.Empty(Opened);

            FormsAlerts.Answers.Enqueue("Rate us");
            await TestApp.Dashboard.ViewModel.RateUsCommand.ExecuteAsync();
            Assert.Equal(new[] { "market://details?id=com.brarerix.app" }, Opened);
        }

        [Fact]
        public async Task ANewerVersionOnTheServerOffersTheUpdateThroughTheStore()
        {
            await TestApp.ToMainThread();
            var token = (await ApiServer.SignInNewUser()).Authentication.AccessToken;
            // Setting a newer version on the server makes the start-up check offer the update; the
            // finally block clears the version again so that other tests are not prompted.
            await Api(HttpMethod.Put, "/api/infrastructure/version/0", token, new { Version = "1.0.1" });
            try
            {
                FormsAlerts.Clear();
                await TestApp.StartAtDashboard();
                TestApp.WaitUntil(() => Opened.Length == 1);
                // The update alert's chosen answer is "Update Now", which is what opened the store
                // page counted above.
                Assert.Equal(("Update for an improved experience", "Update Now"), (FormsAlerts.Shown.Last().Title, FormsAlerts.Shown.Last().Answer));

                FormsAlerts.Answers.Enqueue("Close");
                await TestApp.Dashboard.ViewModel.GetCurrentVersionCommand.ExecuteAsync();
                // Answering "Close" to the next check opens no second page.
                Assert.Single(Opened);
            }
            finally
            {
                await Api(HttpMethod.Put, "/api/infrastructure/version/0", token, new { Version = (string)null });
            }
        }

        [Fact]
        public async Task APushForADreamOrABudgetStoresItsIdAndMarksItNotified()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard(linkAccounts: true);
            var date = DateTime.UtcNow.Date;
            await new DreamRepository().AddNewDream(new { Name = "Bike", Cost = 1200m, TargetDate = date.AddDays(90).ToString("O"), Category = "Sport", Description = "", userId = AppSettings.GetUserInfo().UserName });
            await new BudgetRepository().AddBudget(new { name = "Food", amount = 400m, date = date.AddDays(-10).ToString("O"), durationType = (int)IncomeRecurrance.Monthly, accounts = "[7001]", categories = "[1]" });
            var dream = Assert.Single((await new DreamRepository().GetDreams(DreamFilter.All, DreamOrder.Ascending)).Dreams).Id;
            var budget = Assert.Single((await new BudgetRepository().GetBudgets()).Budgets).Id;

            // Builds a push with entity, id and percentage in its custom data and delivers it as
            // the push library would.
            void Deliver(string entity, string id, string percentage) => Push.Deliver(new PushNotificationReceivedEventArgs
                { CustomData = new Dictionary<string, string> { ["entity"] = entity, ["id"] = id, ["percentage"] = percentage } });
            Deliver("dream", dream.ToString(), "50");
            Deliver("budget", budget, "80");
            // Each push stores the id of its entity, one for a dream and one for a budget.
            Assert.Equal((dream, budget), (AppSettings.GetPushDreamId(), AppSettings.GetPushBudgetId()));

            async Task<double> Notified(string path, string list) => (double)(await Api(HttpMethod.Get, path, AppSettings.AccessToken))[list][0]["NotifiedPercentage"];
            // The server records each push's percentage as NotifiedPercentage on the first item of
            // each list; the test polls until both are saved.
            await TestApp.WaitUntil(async () => await Notified("/api/dream/All/Ascending", "Dreams") == 50 && await Notified("/api/budget", "Budgets") == 80);
        }

        [Fact]
        public async Task GoingOfflineAlertsOnceAndCallsShowTheNoInternetMessage()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            FormsAlerts.Clear();
            try
            {
                Connectivity.SetNetworkAccess(NetworkAccess.None);
                // Going offline twice in a row raises a single "Offline" alert.
                Connectivity.SetNetworkAccess(NetworkAccess.None);
                await TestApp.Dashboard.ViewModel.GetCurrentVersionCommand.ExecuteAsync();
                // The call made while offline adds a second alert, titled with the app name, that
                // holds the no-internet message.
                Assert.Equal(new[] { "Offline", App.AppName }, FormsAlerts.Shown.Select(a => a.Title));
                Assert.Equal(AppConstants.NoInternetMessage, TestApp.LastAlert);
            }
            finally
            {
                // Network access is restored even if an assertion fails, so later tests start
                // online.
                Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            }
        }

        [Fact]
        public async Task TheBackgroundServiceRunsTheConnectivityTriggerEveryMinuteFromItsStart()
        {
            await TestApp.ToMainThread();
            TestApp.Start();
            var context = AndroidDevice.Current.ApplicationContext;
            // Starting the app registers exactly one service, and every background task runs on a
            // 60-second interval.
            Assert.IsType<RealityBackgroundService>(Assert.Single(AndroidDevice.Current.Services));
            Assert.All(BackgroundAggregatorService.CreateTasks(), t => Assert.Equal(TimeSpan.FromSeconds(60), Assert.IsType<BackgroundTriggerService>(t).Interval));

            // As when Android restarts the sticky service: its first run puts a stale flag right.
            var intent = new Intent(context, typeof(RealityBackgroundService));
            context.StopService(intent);
            AppSettings.IsConnected = false;
            context.StartService(intent);
            // Passing means the service's first run sets the connected flag again, without waiting
            // a full interval.
            TestApp.WaitUntil(() => AppSettings.IsConnected);
        }
    }
}
