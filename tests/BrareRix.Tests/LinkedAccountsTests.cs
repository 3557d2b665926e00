/*
 * Tests the linked accounts page: the list and its offline copy, linking through the security
 * summary and the Fastlink web page, unlinking with confirmation, the account limit and the
 * compliance link. OpenList starts a new user at the dashboard, clears alerts and opens the page
 * from the dashboard, then waits until the expected number of accounts has loaded. ServerAccounts
 * reads the ids the server holds, so each test can check the screen against them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using BrareRix.Helper;
using BrareRix.Pages;
using BrareRix.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace BrareRix.Tests
{
    public class LinkedAccountsTests
    {
        /// <summary>A new user's list.</summary>
        private static async Task<LinkedAccountsPage> OpenList(bool linkAccounts, int accounts)
        {
            await TestApp.StartAtDashboard(linkAccounts);
            FormsAlerts.Clear();
            await TestApp.Dashboard.ViewModel.LinkAccountsCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is LinkedAccountsPage page
                && !page.ViewModel.IsLoading && page.ViewModel.Accounts.Count == accounts);
            return (LinkedAccountsPage)TestApp.CurrentPage;
        }

        /// <summary>
        /// Returns the account ids the server holds, to compare with what the page shows.
        /// </summary>
        private static async Task<long[]> ServerAccounts() =>
            (await new YodleeRepository().GetAccounts()).Succeeded().Account.Select(a => a.Id).ToArray();

        [Fact]
        public async Task ListShowsTheServersAccountsAndSavesTheOfflineCopy()
        {
            await TestApp.ToMainThread();
            var list = (await OpenList(true, 2)).ViewModel;

            Assert.Equal(new[] { "Test Bank", "Test Bank" }, list.Accounts.Select(a => a.ProviderName));
            // Each summary is the account name, two spaces, a newline and the value after "$ ",
            // and 5000.0 prints as 5000.
            Assert.Equal(new[] { "Test Everyday  \n$ 1000.5", "Test Saver  \n$ 5000" }, list.Accounts.Select(a => a.Summary));
            Assert.False(list.HasNoAccount);
            // The offline copy maps each account id, as a string key, to its active flag.
            Assert.Equal("[{\"Key\":\"7001\",\"Value\":true},{\"Key\":\"7002\",\"Value\":true}]", AppSettings.OfflineLinkedAccounts);
        }

        [Fact]
        public async Task LinkingShowsTheSecuritySummaryOnceThenTheFastlinkPageLinksTheBank()
        {
            await TestApp.ToMainThread();
            // Setting the flag makes linking show the security summary first.
            AppSettings.ShowSecurityPopup = true;
            var list = (await OpenList(false, 0)).ViewModel;
            Assert.True(list.HasNoAccount);

            await list.LinkAccountCommand.ExecuteAsync();
            var summary = Assert.IsType<SecuritySummaryModalPage>(TestApp.CurrentPage);
            Assert.True(summary.ViewModel.ShowContinue);
            await summary.ViewModel.ContinueCommand.ExecuteAsync();

            TestApp.WaitUntil(() => TestApp.CurrentPage is LinkAccountPage page && page.FindByName<WebView>("webView").Source != null);
            var link = (LinkAccountPage)TestApp.CurrentPage;
            var html = Assert.IsType<HtmlWebViewSource>(link.FindByName<WebView>("webView").Source).Html;
            // The page's HTML carries the locale as its lang attribute, with '_' turned into '-'.
            Assert.Contains($"lang=\"{AppSettings.Locale.Replace('_', '-')}\"", html);
            // Posting the form to the test server links the bank, as the user's submission would.
            await ApiServer.PostFastlinkForm(html);

            await link.ViewModel.CloseCommand.ExecuteAsync();
            Assert.IsType<SecuritySummaryModalPage>(TestApp.CurrentPage);
            await Application.Current.MainPage.Navigation.PopModalAsync(); // back, as Android pops a modal
            // Returning to the list reloads it with both new accounts.
            TestApp.WaitUntil(() => TestApp.CurrentPage is LinkedAccountsPage && list.Accounts.Count == 2);
            Assert.Equal(new long[] { 7001, 7002 }, await ServerAccounts());
            // The flag is cleared after linking, so the summary appears only once.
            Assert.False(AppSettings.ShowSecurityPopup);
        }

        [Fact]
        public async Task UnlinkNeedsConfirmationThenRemovesTheAccount()
        {
            await TestApp.ToMainThread();
            var list = (await OpenList(true, 2)).ViewModel;

            // Answering "Cancel" leaves both the list and the server unchanged.
            FormsAlerts.Answers.Enqueue("Cancel");
            await list.Accounts[0].UnlinkCommand.ExecuteAsync();
            Assert.Equal(2, list.Accounts.Count);
            Assert.Equal(new long[] { 7001, 7002 }, await ServerAccounts());

            FormsAlerts.Answers.Enqueue("Confirm");
            await list.Accounts[0].UnlinkCommand.ExecuteAsync();
            // After "Confirm", the first row, 7001, is gone both locally and on the server.
            Assert.Equal("Account unlinked", FormsAlerts.Shown.Last().Message);
            Assert.Equal(new long[] { 7002 }, list.Accounts.Select(a => a.Id));
            Assert.Equal(new long[] { 7002 }, await ServerAccounts());
        }

        [Fact]
        public async Task AtTheFreeLimitAddingOffersTheSubscriptions()
        {
            await TestApp.ToMainThread();
            var list = (await OpenList(true, 2)).ViewModel;
            // Two linked accounts reach the limit, so linking again prompts for a subscription.
            Assert.Equal(2, AppSettings.MaxAccounts);

            FormsAlerts.Answers.Enqueue("Purchase");
            await list.LinkAccountCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is AvailableSubscriptionsPage);
            Assert.StartsWith("You've reached the limit of 2 accounts", FormsAlerts.Shown.Last().Message);
            // Once the limit is reached, the list also stops allowing more accounts.
            Assert.False(list.CanAddAccounts);
        }

        [Fact]
        public async Task ComplianceLinkOpensTheBrowser()
        {
            await TestApp.ToMainThread();
            var list = (await OpenList(false, 0)).ViewModel;
            await list.ShowComplianceCommand.ExecuteAsync();
            // The last recorded intent is the view intent that opens the compliance URL.
            var intent = AndroidDevice.Current.Intents.Last();
            Assert.Equal(Android.Content.Intent.ActionView, intent.Action);
            Assert.Equal(AppConstants.SecurityComplianceUrl, intent.Data.ToString());
        }
    }
}
