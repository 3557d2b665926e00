/*
 * Drives the budget screens through their view models on the Forms main thread against the test
 * server, covering the list, the create-and-configure pair of pages, editing, deleting and the
 * budget limit. Budgets are seeded straight through BudgetRepository and read back from it, so
 * each test checks both what the screens show and what the server stored. The helpers share one
 * flow: SignInWith seeds budgets and opens the list, Open taps a row into CreateBudgetPage, Next
 * moves on to ConfigureBudgetPage once both linked accounts load, and Save returns to the list. At
 * and WaitForList poll the current page rather than awaiting navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Commands;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.ViewModels;
using BrareRix.ViewModels.Data;
using BrareRix.ViewModels.Data.Items;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace BrareRix.Tests
{
    public class BudgetTests
    {
        [Fact]
        public async Task ListShowsTheServersBudgetsWithTheirStatisticsOrTheEmptyState()
        {
            await TestApp.ToMainThread();
            var list = await SignInWith();
            Assert.True(TestApp.Find<Label>(list).Single(l => l.Text == "No budgets yet").IsVisible);

            // Both budgets start 20 days back. The assertions below show duration 2 reading as a
            // 30-day period and duration 0 as a 7-day one.
            await AddOnServer("Food", 400, 2, -20, "[7001]", "[1]");
            await AddOnServer("Transport", 200, 0, -6, "[7001,7002]", "[2]");
            list = await ShowList(2);
            // Rows come back with the later-seeded Transport first, and percent is current over
            // threshold: 50 / 200 = 25 and 200 / 400 = 50.
            Assert.Collection(list.ViewModel.Budgets,
                b => Assert.Equal(("Transport", 200m, 50m, 25.0, "7 days"), Row(b)),
                b => Assert.Equal(("Food", 400m, 200m, 50.0, "30 days"), Row(b)));
        }

        [Fact]
        public async Task CreateAsksForNameAndAmountThenSavesTheChosenAccountsAndCategories()
        {
            await TestApp.ToMainThread();
            await (await SignInWith()).ViewModel.AddNewBudgetCommand.ExecuteAsync();
            var create = Assert.IsType<CreateBudgetPage>(TestApp.CurrentPage);
            var entries = TestApp.Find<Entry>(create).ToList();
            // Validation checks the name first and then the cost, and the page stays on
            // CreateBudgetPage while either one fails.
            await create.ViewModel.GoToConfigureOptionsCommand.ExecuteAsync();
            Assert.Equal("Please enter a budget name", TestApp.LastAlert);
            entries[0].Text = "Travel";
            await create.ViewModel.GoToConfigureOptionsCommand.ExecuteAsync();
            Assert.Equal("Please enter cost greater than 0", TestApp.LastAlert);
            Assert.IsType<CreateBudgetPage>(TestApp.CurrentPage);

            entries[1].Text = "250";
            TestApp.Find<Picker>(create).Single().SelectedItem = "Weekly";
            TestApp.Find<DatePicker>(create).Single().Date = DateTime.Today.AddDays(-6);
            var configure = await Next(create);
            await configure.ViewModel.ManageAccountsCommand.ExecuteAsync();
            // Switching 7002 off leaves 7001 as the only selected account, as the count below
            // shows.
            await Toggle<LinkedAccountItemViewModel>(false, a => a.Id == 7002);
            await configure.ViewModel.SelectCategoriesCommand.ExecuteAsync();
            // Both category rows are switched on, and the stored ids below show them as 1 and 2.
            await Toggle<CategoryItemViewModel>(true, c => c.Category == "Transport", c => c.Category == "Groceries");
            Assert.Equal(("1 account(s) selected", "2 categorie(s) selected"), (configure.ViewModel.TotalSelectedAccounts, configure.ViewModel.TotalSelectedCategories));

            var list = await Save(configure, 1);
            // 48.2 is 120.5 / 250 × 100 for a weekly budget that started 6 days ago on 7001 only.
            Assert.Equal(("Travel", 250m, 120.5m, 48.2, "7 days"), Row(list.ViewModel.Budgets[0]));
            var stored = (await ServerBudgets()).Single();
            // Ids sorts the stored categories, so the order they were selected in does not matter.
            Assert.Equal(("Weekly", "[7001]", "1,2"), (stored.Statistics.DurationLabel, stored.Accounts, Ids(stored.ListCategory)));
        }

        [Fact]
        public async Task EditOpensTheBudgetAndSavesTheChangedAmountFrequencyAndCategories()
        {
            await TestApp.ToMainThread();
            await SignInWith(("Food", 400, 2, "[1]"));
            var create = await Open(0);
            var entries = TestApp.Find<Entry>(create).ToList();
            var picker = TestApp.Find<Picker>(create).Single();
            // The seeded duration 2 opens as Monthly, and the amount shows as the whole number
            // 400.
            Assert.Equal(("Edit Budget", "Food", "400", "Monthly"), (create.ViewModel.Title, entries[0].Text, entries[1].Text, picker.SelectedItem));

            entries[1].Text = "300";
            picker.SelectedItem = "Quarterly";
            var configure = await Next(create);
            Assert.Equal("1 categorie(s) selected", configure.ViewModel.TotalSelectedCategories);
            await configure.ViewModel.SelectCategoriesCommand.ExecuteAsync();
            // Switching on the row with Id -1 stores all three category ids, while the Groceries
            // row reads as off, as the next assertion and the saved ids show.
            await Toggle<CategoryItemViewModel>(true, c => c.Id == -1);
            Assert.False(configure.ViewModel.Categories.Single(c => c.Category == "Groceries").IsActive);

            var list = await Save(configure, 1);
            // 230 / 300 × 100 = 76.666…, shown rounded to 76.67, and the quarterly period reads as
            // 90 days.
            Assert.Equal(("Food", 300m, 230m, 76.67, "90 days"), Row(list.ViewModel.Budgets[0]));
            var stored = (await ServerBudgets()).Single();
            Assert.Equal(("Quarterly", "1,2,3"), (stored.Statistics.DurationLabel, Ids(stored.ListCategory)));
        }

        [Fact]
        public async Task EditShowsAllOnlyForABudgetOfEveryCategoryAndKeepsAPartOne()
        {
            await TestApp.ToMainThread();
            await SignInWith(("Food", 400, 2, "[1,2]"), ("Everything", 500, 2, "[1,2,3]"));
            // Row 1 is Food, since the list shows the later-seeded budget first. A budget with two
            // of three categories counts them rather than reading as all.
            var configure = await Next(await Open(1));
            Assert.Equal("2 categorie(s) selected", configure.ViewModel.TotalSelectedCategories);
            await Save(configure, 2);
            // Saving without changes must not widen Food to every category.
            Assert.Equal("1,2", Ids((await ServerBudgets()).Single(b => b.Name == "Food").ListCategory));

            configure = await Next(await Open(0));
            Assert.Equal("All categories selected", configure.ViewModel.TotalSelectedCategories);
        }

        [Fact]
        public async Task EditChecksOnlyTheLinkedAccountsThatTheBudgetHolds()
        {
            await TestApp.ToMainThread();
            await SignInWith(("Food", 400, 2, "[1]"));
            (await new YodleeRepository().UnlinkAccount(new YodleeUnlinkAccountCommandV2 { Account = new YodleeAccountViewModel { Id = 7001 } })).Succeeded();
            await (await Open(0)).ViewModel.GoToConfigureOptionsCommand.ExecuteAsync();
            // Next cannot be used here because it waits for two accounts.
            var configure = At<ConfigureBudgetPage>(p => !p.ViewModel.IsLoading && p.ViewModel.Accounts.Count == 1);
            Assert.False(configure.ViewModel.Accounts.Single().IsActive);
        }

        [Fact]
        public async Task AFortnightlyBudgetEditsToo()
        {
            await TestApp.ToMainThread();
            await SignInWith(("Trips", 100, 1, "[2]"));
            var create = await Open(0);
            // The seeded duration 1 opens as Fortnightly.
            Assert.Equal("Fortnightly", TestApp.Find<Picker>(create).Single().SelectedItem);
            TestApp.Find<Entry>(create).First().Text = "Trips away";

            await Save(await Next(create), 1);
            Assert.Empty(FormsAlerts.Shown);
            var stored = (await ServerBudgets()).Single();
            // The server's duration label is compared exactly as the server spells it.
            Assert.Equal(("Trips away", "Forthnightly"), (stored.Name, stored.Statistics.DurationLabel));
        }

        [Fact]
        public async Task DeleteFromEitherScreenRemovesTheBudget()
        {
            await TestApp.ToMainThread();
            await SignInWith(("Food", 400, 2, "[1]"), ("Bus", 50, 0, "[2]"));
            // Row 0 is the later-seeded Bus, so deleting from the create page leaves only Food.
            await (await Open(0)).ViewModel.DeleteCommand.ExecuteAsync();
            Assert.Equal("Food", WaitForList(1).ViewModel.Budgets.Single().Name);

            // The second delete runs from the configure page instead.
            await (await Next(await Open(0))).ViewModel.DeleteCommand.ExecuteAsync();
            WaitForList(0);
            Assert.Empty(await ServerBudgets());
        }

        [Fact]
        public async Task AtTheLimitAddingOffersTheSubscriptions()
        {
            await TestApp.ToMainThread();
            var list = await SignInWith(("Food", 400, 2, "[1]"), ("Bus", 50, 0, "[2]"));
            // The answer is queued before the command, so the limit prompt takes "Later" and the
            // app stays on the list.
            FormsAlerts.Answers.Enqueue("Later");
            await list.ViewModel.AddNewBudgetCommand.ExecuteAsync();
            Assert.Equal("You've reached the limit of 2 budgets, purchase a subscription to add more budgets", TestApp.LastAlert);
            Assert.IsType<BudgetPage>(TestApp.CurrentPage);

            // Answering "Purchase" instead leads to the subscriptions page.
            FormsAlerts.Answers.Enqueue("Purchase");
            await list.ViewModel.AddNewBudgetCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is AvailableSubscriptionsPage);
        }

        /// <summary>
        /// Packs a row into one tuple so the whole row is checked by a single Assert.Equal.
        /// </summary>
        private static object Row(BudgetItemViewModel b) => (b.Name, b.ThresholdValue, b.CurrentValue, b.Percent, b.DurationText);

        /// <summary>
        /// Sorts before joining, so the stored order never affects the comparison; for example,
        /// [2,1] gives "1,2".
        /// </summary>
        private static string Ids(List<long> ids) => string.Join(",", ids.OrderBy(id => id));

        /// <summary>A new user with the bank linked and these budgets (from 20 days ago, on 7001), at the budget list.</summary>
        private static async Task<BudgetPage> SignInWith(params (string Name, int Amount, int Duration, string Categories)[] budgets)
        {
            await TestApp.StartAtDashboard(linkAccounts: true);
            foreach (var b in budgets)
            {
                await AddOnServer(b.Name, b.Amount, b.Duration, -20, "[7001]", b.Categories);
            }
            return await ShowList(budgets.Length);
        }

        private static async Task<BudgetPage> ShowList(int count)
        {
            // Opens the list from the menu page, which is the Master of the dashboard at the
            // NavigationPage root.
            await ((MenuPage)((DashBoardPage)((NavigationPage)Application.Current.MainPage).RootPage).Master).ViewModel.GoToBudgetCommand.ExecuteAsync();
            var list = WaitForList(count);
            // Alerts raised while loading are dropped, so tests see only the alerts their own
            // steps raise.
            FormsAlerts.Clear();
            return list;
        }

        private static BudgetPage WaitForList(int count) =>
            At<BudgetPage>(p => !p.ViewModel.IsLoading && p.ViewModel.Budgets.Count == count && p.ViewModel.IsNoBudget == (count == 0));

        private static T At<T>(Func<T, bool> ready) where T : Page
        {
            // Polls until the current page is a T that passes the check.
            TestApp.WaitUntil(() => TestApp.CurrentPage is T page && ready(page));
            return (T)TestApp.CurrentPage;
        }

        private static async Task AddOnServer(string name, int amount, int durationType, int startDays, string accounts, string categories)
        {
            // The start date is sent as a round-trip ISO 8601 string, offset from the current UTC
            // time by startDays, so -20 means 20 days ago.
            var date = DateTime.UtcNow.AddDays(startDays).ToString("O");
            (await new BudgetRepository().AddBudget(new { name, amount, date, durationType, accounts, categories })).Succeeded();
        }

        private static async Task<List<BudgetVm>> ServerBudgets() => (await new BudgetRepository().GetBudgets()).Succeeded().Budgets;

        private static async Task<CreateBudgetPage> Open(int index)
        {
            // Taps the detail command of the row on the page now showing, which must be the budget
            // list.
            await ((BudgetPage)TestApp.CurrentPage).ViewModel.Budgets[index].DetailCommand.ExecuteAsync();
            return At<CreateBudgetPage>(p => true);
        }

        private static async Task<ConfigureBudgetPage> Next(CreateBudgetPage create)
        {
            await create.ViewModel.GoToConfigureOptionsCommand.ExecuteAsync();
            // Waits for both linked accounts, so this helper only suits tests that keep 7001 and
            // 7002 linked.
            return At<ConfigureBudgetPage>(p => !p.ViewModel.IsLoading && p.ViewModel.Accounts.Count == 2);
        }

        private static async Task<BudgetPage> Save(ConfigureBudgetPage configure, int count)
        {
            await configure.ViewModel.SaveCommand.ExecuteAsync();
            // count is the number of budgets the list should hold after saving.
            return WaitForList(count);
        }

        /// <summary>Flips the switches of these rows in the open popup, as the user taps them, then closes it.</summary>
        private static async Task Toggle<T>(bool on, params Func<T, bool>[] rows)
        {
            // Only switches in the topmost popup are searched, which is the popup the last command
            // opened.
            var switches = TestApp.Find<Switch>(PopupNavigation.Instance.PopupStack.Last()).ToList();
            foreach (var row in rows)
            {
                // Single requires each predicate to match exactly one switch, found through the
                // row view model bound to it.
                switches.Single(s => s.BindingContext is T item && row(item)).IsToggled = on;
            }
            // Closes the popup before the next step, as the user would.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
