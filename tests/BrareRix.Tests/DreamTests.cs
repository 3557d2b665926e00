/*
 * Checks the dream screens end to end against the test server: the dashboard's current and
 * completed tabs, adding, editing, deleting, completing and reordering dreams, and the link
 * prompt. OpenDreams seeds dreams through DreamRepository, waits for the dashboard to sync the
 * user's finance settings and opens the dream dashboard from the menu. WaitForDreams and OpenDream
 * then poll until the page has loaded and clear earlier alerts, so each check on FormsAlerts sees
 * only what the step under test raised. StoredDreams reads the server's copy to confirm what the
 * screens saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.Behavior;
using BrareRix.Helper;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace BrareRix.Tests
{
    /// <summary>
    /// The dream screens. With the test bank linked, 6000.50 is available and 2720 can be saved
    /// a month (income 3000 less expenses 280 in the month up to today).
    /// </summary>
    public class DreamTests
    {
        [Fact]
        public async Task DashboardListsCurrentAndCompletedDreamsWithProgressAndTotal()
        {
            await TestApp.ToMainThread();
            var dreams = await OpenDreams(true, ("Car", 1000m), ("House", 8000m), ("Bike", 500m));
            (await new DreamRepository().CompleteDream(new[] { dreams.CurrentDreams[2].Id })).Succeeded();
            dreams.LoadData();
            TestApp.WaitUntil(() => dreams.CompletedDreams.Count == 1 && !dreams.IsLoading);

            // Car and House need 9000, 2999.50 more: two months of saving after today's credit.
            var availableBy = DateTime.UtcNow.Date.AddDays(60);
            Assert.Equal(new[] { ("Car", "100%"), ("House", "75%") }, dreams.CurrentDreams.Select(d => (d.Title, d.PercentText)));
            Assert.Equal(availableBy.ToString("MMM dd"), dreams.CurrentDreams[1].AvailableByDateText);
            // The total counts only current dreams, 1000 + 8000 = 9000, shown as $9K; the
            // completed Bike is left out.
            Assert.Equal(("$9K", availableBy.ToString("MMM dd yyyy")), (dreams.TotalDreamCostText, dreams.TotalAvailableByText));
            Assert.True(dreams.IsShowCurrentTab && dreams.IsShowTotalSection && !dreams.IsShowCompletedTab);

            // Switching the filter swaps which tab and which summary section are shown.
            dreams.FilterCommand.Execute("Completed");
            Assert.True(dreams.IsShowCompletedTab && dreams.IsShowTotalCompletedDreamSection && !dreams.IsShowCurrentTab);
            // The completed Bike gives a count of 1 and $500 saved.
            Assert.Equal(("Bike", "1", "$500"), (dreams.CompletedDreams[0].Title, dreams.NumberOfCompletedDreamsText, dreams.SavedMoneyText));
        }

        [Fact]
        public async Task AddShowsSuggestedSavingsStoresTheDreamAndListsIt()
        {
            await TestApp.ToMainThread();
            await (await OpenDreams(false)).AddNewDreamCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is AddNewDreamPage page && !page.ViewModel.IsLoading);
            var add = (AddNewDreamPage)TestApp.CurrentPage;
            // Saving with no title raises one alert and stays on the add page.
            await add.ViewModel.SaveCommand.ExecuteAsync();
            Assert.Equal("Title is required", Assert.Single(FormsAlerts.Shown).Message);
            Assert.Same(add, TestApp.CurrentPage);

            TestApp.Find<Entry>(add).ElementAt(0).Text = "Trip";
            var cost = TestApp.Find<Entry>(add).ElementAt(1);
            cost.Text = "200000000";
            // The range behavior clamps an oversized cost to 100000000 and then counts it as
            // valid.
            Assert.True(cost.Text == "100000000" && cost.Behaviors.OfType<RangeNumberValidatorBehavior>().Single().IsValid);
            // A thousands separator is accepted, and the stored cost below is 1200.
            cost.Text = "1,200";
            var target = DateTime.Now.Date.AddDays(100);
            add.FindByName<DatePicker>("datePicker").Date = target;
            var picker = add.FindByName<Picker>("picker");
            // The categories offered are the bank's category names in alphabetical order.
            Assert.Equal(new[] { "Groceries", "Salary", "Transport" }, picker.ItemsSource.Cast<string>());
            picker.SelectedItem = "Transport";
            TestApp.Find<Editor>(add).First().Text = "Japan";
            // 1200 over the three whole months left.
            Assert.Equal("$400 per month", add.ViewModel.SuggestedSavingsText);

            await add.ViewModel.SaveCommand.ExecuteAsync();
            Assert.Equal("Trip", Assert.Single(WaitForDreams().CurrentDreams).Title);
            var stored = Assert.Single(await StoredDreams());
            // The stored target date is converted to local time to match the local date that was
            // picked.
            Assert.Equal(("Trip", 1200m, target, "Transport", "Japan"), (stored.Title, stored.Cost, stored.TargetDate.ToLocalTime(), stored.Category, stored.Description));
        }

        [Fact]
        public async Task EditOpensTheDreamsValuesAndSavesAChange()
        {
            await TestApp.ToMainThread();
            var edit = OpenDream(await OpenDreams(false, ("Car", 1000m)), 0);
            // The category arrives after the page loads, so the test waits for it before reading
            // the fields.
            TestApp.WaitUntil(() => edit.ViewModel.Category == "Transport");
            Assert.Equal(("Car", 1000m), (edit.ViewModel.Title, decimal.Parse(edit.ViewModel.CostText)));
            // An invalid cost is typed and then corrected, and Back must discard the change, so
            // the list still shows $1K.
            TestApp.Find<Entry>(edit).ElementAt(1).Text = "9x";
            TestApp.Find<Entry>(edit).ElementAt(1).Text = "9000";
            await edit.ViewModel.BackCommand.ExecuteAsync();
            Assert.Equal("$1K", WaitForDreams().CurrentDreams[0].CostText);
            edit = OpenDream(WaitForDreams(), 0);
            TestApp.WaitUntil(() => edit.ViewModel.Category == "Transport");

            TestApp.Find<Entry>(edit).ElementAt(0).Text = "Van";
            TestApp.Find<Entry>(edit).ElementAt(1).Text = "2500";
            await edit.ViewModel.SaveCommand.ExecuteAsync();
            var item = WaitForDreams().CurrentDreams[0];
            // 2500 shows in thousands as $2.5K.
            Assert.Equal(("Van", "$2.5K"), (item.Title, item.CostText));
            var stored = Assert.Single(await StoredDreams());
            Assert.Equal(("Van", 2500m, "Transport"), (stored.Title, stored.Cost, stored.Category));
        }

        [Fact]
        public async Task DeleteRemovesTheDreamOnlyOnceConfirmed()
        {
            await TestApp.ToMainThread();
            var dreams = await OpenDreams(false, ("Car", 1000m));
            var edit = OpenDream(dreams, 0);
            // Answering "No" to the confirmation keeps both the edit page and the stored dream.
            FormsAlerts.Answers.Enqueue("No");
            await edit.ViewModel.DeleteCommand.ExecuteAsync();
            Assert.Same(edit, TestApp.CurrentPage);
            Assert.Single(await StoredDreams());

            FormsAlerts.Answers.Enqueue("Yes");
            await edit.ViewModel.DeleteCommand.ExecuteAsync();
            // Confirming returns to the same dashboard view model, which then drops the dream.
            Assert.Same(dreams, WaitForDreams());
            TestApp.WaitUntil(() => dreams.CurrentDreams.Count == 0);
            Assert.Empty(await StoredDreams());
        }

        [Fact]
        public async Task CompleteMovesAFundedDreamToCompletedAndRefusesBelowFullProgress()
        {
            await TestApp.ToMainThread();
            var dreams = await OpenDreams(true, ("Car", 1000m), ("House", 8000m));
            var house = OpenDream(dreams, 1);
            // House is 75% funded, so completing it is refused with that percentage and the page
            // stays open.
            await house.ViewModel.CompleteCommand.ExecuteAsync();
            Assert.Equal("The dream is 75% completed", Assert.Single(FormsAlerts.Shown).Message);
            Assert.Same(house, TestApp.CurrentPage);
            await house.ViewModel.BackCommand.ExecuteAsync();

            // Car is fully funded, so completing it succeeds with a "Hurrah!" alert and returns to
            // the dashboard.
            await OpenDream(WaitForDreams(), 0).ViewModel.CompleteCommand.ExecuteAsync();
            Assert.Equal("Hurrah!", Assert.Single(FormsAlerts.Shown).Title);
            Assert.Same(dreams, WaitForDreams());
            TestApp.WaitUntil(() => dreams.CompletedDreams.Count == 1);
            Assert.Equal(("Car", "House"), (dreams.CompletedDreams[0].Title, Assert.Single(dreams.CurrentDreams).Title));
            // Exactly one of the two stored dreams is marked complete on the server.
            Assert.Equal(new[] { false, true }, (await StoredDreams()).Select(d => d.IsComplete));
        }

        [Fact]
        public async Task MoveUpChangesThePriorityOnTheServer()
        {
            await TestApp.ToMainThread();
            var dreams = await OpenDreams(false, ("Car", 1000m), ("House", 8000m));
            var house = dreams.CurrentDreams[1];
            // Clicks the Move up button bound to the House row, as a tap would.
            TestApp.Find<Button>(TestApp.CurrentPage).Single(b => b.Text == "Move up" && b.BindingContext == house).SendClicked();

            TestApp.WaitUntil(() => dreams.CurrentDreams.FirstOrDefault()?.Title == "House");
            // The server numbers priorities from 1, so House takes 1 and Car moves to 2.
            Assert.Equal(new[] { ("House", 1), ("Car", 2) }, (await StoredDreams()).Select(d => (d.Title, d.Priority)));

            bool? moved = null;
            // With no network, the update must report failure through the callback, clear loading
            // and show the no-internet alert.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            try
            {
                await dreams.UpdatePriority(1, 0, ok => moved = ok);
            }
            finally
            {
                // Network access is restored even if the call throws, so later tests run online.
                Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            }
            Assert.True(moved == false && !dreams.IsLoading);
            Assert.Equal(AppConstants.NoInternetMessage, TestApp.LastAlert);
        }

        [Fact]
        public async Task LinkButtonOpensLinkedAccountsWhenNoneAreLinked()
        {
            await TestApp.ToMainThread();
            var dreams = await OpenDreams(false);
            // A user with no linked account gets the link prompt.
            Assert.True(dreams.ShowLinkAccount);
            await dreams.GoToLinkAccountCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is LinkedAccountsPage);
        }

        /// <summary>Starts at the dashboard, adds the dreams (due in 90 days) and opens the dream dashboard from the menu.</summary>
        private static async Task<DreamDashboardViewModel> OpenDreams(bool linkAccounts, params (string Title, decimal Cost)[] dreams)
        {
            await TestApp.StartAtDashboard(linkAccounts);
            foreach (var (title, cost) in dreams)
            {
                (await new DreamRepository().AddNewDream(new { Name = title, Cost = cost, TargetDate = DateTime.UtcNow.Date.AddDays(90).ToString("O"), Category = "Transport" })).Succeeded();
            }
            // The dashboard syncs the new user's finance filter: monthly, last credit today.
            TestApp.WaitUntil(() => AppSettings.IncomeRecurrance == "Monthly" && AppSettings.LastCreditDate == DateTime.UtcNow.ToString("yyyy-MM-dd"));
            // The dashboard is the NavigationPage root, and its Master is the menu that opens the
            // dreams.
            var dashboard = (DashBoardPage)((NavigationPage)Application.Current.MainPage).RootPage;
            await ((MenuPage)dashboard.Master).ViewModel.GoToDreamDashboardCommand.ExecuteAsync();
            return WaitForDreams();
        }

        private static DreamDashboardViewModel WaitForDreams()
        {
            // The dashboard counts as ready only once it has loaded and shows the current tab.
            TestApp.WaitUntil(() => TestApp.CurrentPage is DreamDashboardPage page && !page.ViewModel.IsLoading && page.ViewModel.IsShowCurrentTab);
            // Earlier alerts are cleared, so later single-alert checks count only new ones.
            FormsAlerts.Clear();
            return ((DreamDashboardPage)TestApp.CurrentPage).ViewModel;
        }

        private static EditDreamPage OpenDream(DreamDashboardViewModel dreams, int index)
        {
            // The command's task is discarded, and the wait below polls for the loaded edit page
            // instead.
            _ = dreams.CurrentDreams[index].DetailCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is EditDreamPage page && !page.ViewModel.IsLoading);
            FormsAlerts.Clear();
            return (EditDreamPage)TestApp.CurrentPage;
        }

        /// <summary>
        /// Reads every dream, complete or not, in ascending order.
        /// </summary>
        private static async Task<List<DreamVm>> StoredDreams() =>
            (await new DreamRepository().GetDreams(DreamFilter.All, DreamOrder.Ascending)).Succeeded().Dreams;

    }
}
