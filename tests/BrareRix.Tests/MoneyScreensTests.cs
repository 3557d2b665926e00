/*
 * Runs the app's money screens end to end on the main thread. Each test starts a signed-in user at
 * the dashboard through Start, opens screens by running menu, summary or page commands through
 * Open, and then polls view model or page state with TestApp.WaitUntil until the expected figures
 * appear. State is shared through static objects (TestApp, AppSettings, FormsAlerts,
 * PopupNavigation), so every test begins with Start, which restarts the app and clears recorded
 * alerts. The asserted figures come from the accounts Start links; the last test starts without
 * them to check the empty states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.ViewModels;
using BrareRix.ViewModels.Data;
using BrareRix.ViewModels.Data.Items;
using MvvmCross.Core.ViewModels;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using Xunit;

namespace BrareRix.Tests
{
    public class MoneyScreensTests
    {
        [Fact]
        public async Task MenuEntriesOpenTheirScreensAsTheDetail()
        {
            await TestApp.ToMainThread();
            await Start();
            var summary = TestApp.CurrentPage;
            // Summary is already the detail at this point, so asking for it again must not replace
            // the page; Assert.Same checks the instance is unchanged.
            await TestApp.Dashboard.ViewModel.GoToSummaryCommand.ExecuteAsync();
            Assert.Same(summary, TestApp.CurrentPage);
            // Both submenus have to be expanded before their entries are reachable; the assertion
            // below reads their layouts' visibility from the master page.
            Menu.ExpandVisualizeMenuCommand.Execute(null);
            Menu.ExpandTalkToUsMenuCommand.Execute(null);
            Assert.True(TestApp.Dashboard.Master.FindByName<StackLayout>("visualizeMenu").IsVisible && TestApp.Dashboard.Master.FindByName<StackLayout>("talkToUsMenu").IsVisible);

            var m = Menu;
            // Each pair is a menu command and the page type it must show; they run in this order,
            // so every screen opens on top of the one before.
            foreach (var (command, page) in new (ICommand, Type)[] {
                (m.VisualizeMenus[0].ShowDetailCommand, typeof(FinancialPage)), (m.VisualizeMenus[1].ShowDetailCommand, typeof(ExpenseVisualisationPage)),
                (m.VisualizeMenus[2].ShowDetailCommand, typeof(CashflowByCategoryPage)), (m.GoToDreamDashboardCommand, typeof(DreamDashboardPage)),
                (m.AddNewDreamCommand, typeof(AddNewDreamPage)), (m.GoToBudgetCommand, typeof(BudgetPage)), (m.LinkAccountsCommand, typeof(LinkedAccountsPage)),
                (m.SettingsCommand, typeof(SettingsPage)), (m.GoToAvailableSubscriptionsCommand, typeof(AvailableSubscriptionsPage)), (m.GoToSummaryCommand, typeof(SummaryPage)) })
            {
                command.Execute(null);
                // Requiring the detail NavigationPage's current page to be the current page proves
                // the screen opened inside the detail and not as a separate modal.
                TestApp.WaitUntil(() => page.IsInstanceOfType(TestApp.CurrentPage) && ((NavigationPage)TestApp.Dashboard.Detail).CurrentPage == TestApp.CurrentPage);
            }

            // The last two commands opened subscriptions and then summary, so one back press must
            // return to the subscriptions page; this shows summary was pushed, not swapped in.
            Application.Current.MainPage.SendBackButtonPressed();
            TestApp.WaitUntil(() => TestApp.CurrentPage is AvailableSubscriptionsPage);
        }

        [Fact]
        public async Task SummaryShowsAccountsPeriodFiguresAndHighestDreamAndItsShortcutsOpenTheirScreens()
        {
            await TestApp.ToMainThread();
            await Start();
            (await new DreamRepository().AddNewDream(new { Name = "Boat", Cost = 12000m, TargetDate = DateTime.UtcNow.AddYears(2).ToString("O"), Category = "Sea", Description = "", userId = AppSettings.GetUserInfo().UserName })).Succeeded();
            // Opening the dream dashboard first means the summary opened next is a new instance
            // that loads with the dream already stored.
            Open<DreamDashboardPage>(Menu.GoToDreamDashboardCommand);
            var s = Open<SummaryPage>(Menu.GoToSummaryCommand).ViewModel;
            // IsLoaded is compared with 1; the figures below are only read once loading has
            // finished.
            TestApp.WaitUntil(() => s.IsLoaded == 1);
            Assert.Equal("Test Saver $5K, Test Everyday $1K", $"{s.Account1Name} {s.Account1Value}, {s.Account2Name} {s.Account2Value}");
            Assert.Equal("$ 2.72K per month, $ 6K, Total spent in 30 days $280", $"{s.SavingAmountText} {s.SavingRecurrance}, {s.AvailableAmountText}, {s.TotalSpentText} {s.SpendCenterValueText}");
            Assert.Equal(new[] { "Groceries $200", "Transport $80" }, s.Expenses.Select(e => $"{e.Category} {e.ValueText}"));
            // The dream's percent is asserted as 50%, and ShowAvailableSection must be true.
            Assert.Equal("Boat $12K 50% True", $"{s.HighestDream.Title} {s.HighestDream.CostText} {s.HighestDream.PercentText} {s.ShowAvailableSection}");

            // Each shortcut is a function of the view model and not a command captured once,
            // because the summary page may be a new instance on every pass.
            foreach (var (command, page) in new (Func<SummaryViewModel, ICommand>, Type)[] {
                (v => v.GoToDreamDashboardCommand, typeof(DreamDashboardPage)), (v => v.GoToAddDreamCommand, typeof(AddNewDreamPage)),
                (v => v.GoToFinancialManagementCommand, typeof(FinancialPage)), (v => v.GoToExpenseVisualisationCommand, typeof(ExpenseVisualisationPage)),
                (v => v.GoToSpendingVisualisationCommand, typeof(ExpenseVisualisationPage)), (v => v.LinkAccountsCommand, typeof(LinkedAccountsPage)),
                (v => v.GoToFinancialFilterCommand, typeof(FinanceFilterPage)) })
            {
                // A shortcut leaves Summary, so every pass after the first reopens it through the
                // menu unless Summary is still the current page.
                s = (TestApp.CurrentPage as SummaryPage ?? Open<SummaryPage>(Menu.GoToSummaryCommand)).ViewModel;
                // The shortcuts are only run once the financial section has loaded.
                TestApp.WaitUntil(() => s.HasFinancialSection);
                command(s).Execute(null);
                TestApp.WaitUntil(() => page.IsInstanceOfType(TestApp.CurrentPage));
            }
        }

        [Fact]
        public async Task FinancialListsIncomesAndExpensesByCategoryAndHidesItsTutorial()
        {
            await TestApp.ToMainThread();
            // Set before Start so the Financial view model reads a first visit and shows its
            // tutorial.
            AppSettings.IsFirstVisitFinancialPage = true;
            await Start();
            var financial = Open<FinancialPage>(Menu.VisualizeMenus[0].ShowDetailCommand).ViewModel;
            // Five rows: two headers, Income and Expenses, each followed by its categories, one
            // under Income and two under Expenses.
            TestApp.WaitUntil(() => financial.Financials.Count == 5);
            Assert.Equal(new[] { "Income $3K", "Salary $3K", "Expenses $280", "Groceries $200", "Transport $80" },
                financial.Financials.Select(f => f.IsHeader ? $"{f.Header} {f.HeaderValueText}" : $"{f.Title} {f.ValueText}"));

            Assert.True(financial.IsFirstVisit);
            financial.HideTutorialCommand.Execute(null);
            // Hiding the tutorial clears both the view model flag and the stored setting, so later
            // visits skip it.
            Assert.False(financial.IsFirstVisit || AppSettings.IsFirstVisitFinancialPage);

            // Row 3 is the Groceries item, the first category under the Expenses header, because
            // headers take places in the same list.
            var detail = Open<TransactionDetailPage>(financial.Financials[3].ShowDetailCommand).ViewModel;
            Assert.Equal("Groceries Transactions (2) $200", $"{detail.Category} {detail.TransactionCountText} {detail.TotalAmountText}");
        }

        [Fact]
        public async Task SavingPotentialHeadingFollowsTheFrequencyChosenInTheFilter()
        {
            await TestApp.ToMainThread();
            await Start();
            var financial = Open<FinancialPage>(Menu.VisualizeMenus[0].ShowDetailCommand).ViewModel;
            // The heading follows the filter's frequency; Start waits for Monthly, so Monthly is
            // the starting value.
            Assert.Equal("Monthly saving potential", financial.TitleText);
            var filter = Open<FinanceFilterPage>(financial.ChangeFinanceFilterCommand);
            // The filter page has exactly one Picker; Single throws if that changes.
            TestApp.Find<Picker>(filter).Single().SelectedItem = "Weekly";
            filter.ViewModel.SaveCommand.Execute(null);
            // Saving closes the filter and returns to Financial, whose existing view model must
            // rebuild its heading.
            TestApp.WaitUntil(() => TestApp.CurrentPage is FinancialPage && financial.TitleText == "Weekly saving potential");
        }

        [Fact]
        public async Task SpendingShowsExpensesByCategoryWithTheirColoursAndTotal()
        {
            await TestApp.ToMainThread();
            await Start();
            var spending = Open<ExpenseVisualisationPage>(Menu.GoToSpendingVisualisationCommand).ViewModel;
            // Expenses starts null, so the null-conditional keeps the poll from throwing before
            // data arrives.
            TestApp.WaitUntil(() => spending.Expenses?.Count == 2);
            Assert.Equal("Total spent in 30 days $280", $"{spending.Title} {spending.TotalExpensesText}");
            // Percentages are each category's share of the $280 total: 200 / 280 = 71.43% and 80 /
            // 280 = 28.57%. The colours are compared as hex strings.
            Assert.Equal(new[] { "Groceries $200 71.43% #FF29ABDF", "Transport $80 28.57% #FFF6416C" },
                spending.Expenses.Select(e => $"{e.Category} {e.ValueText} {e.PercentText} {e.ModelColor.ToHex()}"));
        }

        [Fact]
        public async Task CashflowChartFollowsTheChosenCategoriesAndFrequency()
        {
            await TestApp.ToMainThread();
            await Start();
            var page = Open<CashflowByCategoryPage>(Menu.GoToCashflowByCategoryCommand);
            var chart = page.FindByName<SfChart>("sfChart");
            // Waiting for two series means the chart has been bound, though Points reads only the
            // first.
            TestApp.WaitUntil(() => chart.Series.Count == 2);
            // The first series holds two points, 79.5 and 120.5, which add up to 200.
            Assert.Equal(new[] { 79.5, 120.5 }, Points(chart));

            page.ViewModel.SelectCategoriesCommand.Execute(null);
            var popup = Assert.IsType<CategoryTogglePopupPage>(PopupNavigation.Instance.PopupStack.Last());
            // Choosing Transport in the autocomplete and switching Groceries off changes the
            // categories the chart plots; closing the popup applies the choice.
            popup.FindByName<SfAutoComplete>("autoComplete").SelectedItem = "Transport";
            TestApp.Find<Switch>(popup).Single(s => ((CategoryItemViewModel)s.BindingContext).Category == "Groceries").IsToggled = false;
            await PopupNavigation.Instance.PopAsync();
            // After the change the first series holds 30 and 50, which add up to 80; the series
            // count stays at two.
            Assert.Equal(new[] { 30d, 50 }, Points(chart));
            Assert.Equal(2, chart.Series.Count);

            var picker = page.FindByName<Picker>("PickerFrequency");
            page.ViewModel.SelectFrequencyCommand.Execute(null);
            // The two IsFocused writes through the internal property key make the picker look as
            // if it opened and closed, so the view model runs its handling of the choice.
            picker.SelectedItem = "Weekly";
            picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
            picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
            // A weekly frequency changes the title to 7 days and leaves a single point of 50 for
            // the chosen category.
            TestApp.WaitUntil(() => page.ViewModel.Title == "Total spent in 7 days" && Points(chart).SequenceEqual(new[] { 50d }));
            // The total, 170.5, is more than the single charted point of 50, so it is not limited
            // by the category choice.
            Assert.Equal("$170.5", page.ViewModel.TotalExpensesText);
        }

        [Fact]
        public async Task TransactionDetailSearchesAndChangesACategoryThatIsStoredAndRefreshesTheList()
        {
            await TestApp.ToMainThread();
            await Start();
            var spending = Open<ExpenseVisualisationPage>(Menu.GoToSpendingVisualisationCommand).ViewModel;
            TestApp.WaitUntil(() => spending.Expenses?.Count == 2);
            // Index 1 is Transport, the second category in the Spending list.
            var page = Open<TransactionDetailPage>(spending.Expenses[1].ShowDetailCommand);
            var detail = page.ViewModel;
            // Transport's $80 is made up of two transactions, labelled TRAIN and BUS.
            Assert.Equal("Transport Transactions (2) $80 TRAIN BUS", $"{detail.Category} {detail.TransactionCountText} {detail.TotalAmountText} {string.Join(" ", detail.Transactions.Select(t => t.Label))}");
            // Typing "bu" leaves only BUS, so the search matches part of a label and ignores case.
            TestApp.Find<Entry>(page).Single().Text = "bu";
            var bus = Assert.Single(detail.Transactions);

            // The command's task is kept and awaited only after the pushed page is popped, because
            // it does not finish while the category page is still open.
            var leftWithBack = ((IMvxAsyncCommand)bus.ChangeTransactionCategoryCommand).ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is ChangeTransactionCategoryPage);
            await TestApp.CurrentPage.Navigation.PopAsync();
            await leftWithBack;
            // Leaving with back and without saving returns to the same detail page instance.
            Assert.Same(page, TestApp.CurrentPage);

            var change = Open<ChangeTransactionCategoryPage>(bus.ChangeTransactionCategoryCommand);
            // The picker must not be changed until the view model has loaded the transaction's
            // current category.
            TestApp.WaitUntil(() => change.ViewModel.CurrentTransactionCategory == "Transport");
            change.FindByName<Picker>("picker").SelectedItem = "Groceries";
            await change.ViewModel.SaveCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage == page && detail.Transactions.Count == 1);
            // With BUS moved away only TRAIN remains, at $50, so BUS was $30, and the count text
            // switches to the singular "Transaction".
            Assert.Equal("TRAIN Transaction (1) $50", $"{detail.Transactions[0].Label} {detail.TransactionCountText} {detail.TotalAmountText}");

            // Reading the transactions again from the repository checks that the change was saved
            // on the server and not only on screen. Groceries is the first expense category here.
            var groceries = (await new YodleeRepository().GetTransactions()).Succeeded().Transaction["AUD"].Transactions[TransactionType.Expense][0];
            // Groceries grows from 200 to 230 by the $30 of BUS.
            Assert.Equal("Groceries 230", $"{groceries.Category} {groceries.TotalValue}");
            // The Spending view model opened earlier refreshes on its own to show $230 and $50.
            TestApp.WaitUntil(() => spending.Expenses.Select(e => e.ValueText).SequenceEqual(new[] { "$230", "$50" }));
        }

        [Fact]
        public async Task FinanceFilterTogglesAnAccountAndSavesThenTheSummaryReloads()
        {
            await TestApp.ToMainThread();
            await Start();
            // Start leaves Summary as the current page; its view model is kept to check that it
            // reloads after the filter is saved.
            var summary = ((SummaryPage)TestApp.CurrentPage).ViewModel;
            var page = Open<FinanceFilterPage>(Menu.GoToFinancialFilterCommand);
            TestApp.WaitUntil(() => page.ViewModel.Accounts.Count == 2);
            page.ViewModel.ManageAccountsCommand.Execute(null);
            var popup = Assert.IsType<AccountTogglePopupPage>(PopupNavigation.Instance.PopupStack.Last());
            // Account 7002 is switched off in the popup; the next step polls the server until it
            // reports that account inactive, so the change is saved when the switch changes and
            // not only when the popup closes.
            TestApp.Find<Switch>(popup).Single(s => ((LinkedAccountItemViewModel)s.BindingContext).Id == 7002).IsToggled = false;
            var accounts = new YodleeRepository();
            await TestApp.WaitUntil(async () => !(await accounts.GetAccounts()).Account.Single(a => a.Id == 7002).IsActive);
            await PopupNavigation.Instance.PopAsync();
            var payDayPicker = page.FindByName<DatePicker>("lastCreditDatePicker");
            // The page must finish loading, and its summary must equal what the helper computes
            // from the picker's date and frequency, before the test changes them.
            TestApp.WaitUntil(() => !page.ViewModel.IsLoading && page.ViewModel.PotentialSummary == HelperClasses.GetPotentialSummary(payDayPicker.Date, (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), page.ViewModel.Frequency)));

            var payDay = DateTime.UtcNow.Date.AddDays(-3);
            payDayPicker.Date = payDay;
            TestApp.Find<Picker>(page).Single().SelectedItem = "Weekly";
            // Both changes update the summary at once, with no wait, giving the week that ends on
            // the pay day.
            Assert.Equal($"Potential per week, from {Day(payDay.AddDays(-7))} to {Day(payDay)}", page.ViewModel.PotentialSummary);
            page.ViewModel.SaveCommand.Execute(null);
            TestApp.WaitUntil(() => TestApp.CurrentPage is SummaryPage && summary.SavingRecurrance == "per week");
            // The expected saving, -120.5, is the negative of the single expense left, Groceries
            // $120.5, after one account is excluded and the period is a week.
            Assert.Equal("$ -120.5 $ 1K Total spent in 7 days", $"{summary.SavingAmountText} {summary.AvailableAmountText} {summary.TotalSpentText}");
            Assert.Equal(new[] { "Groceries $120.5" }, summary.Expenses.Select(e => $"{e.Category} {e.ValueText}"));

            var saved = (await new UserPreferencesRepository().GetFinanceFilter()).Succeeded().Filter;
            // The server keeps the date as yyyy-MM-dd and the frequency by name.
            Assert.Equal($"{payDay:yyyy-MM-dd} Weekly", $"{saved.LastCreditDate} {saved.Recurrance}");
            // Local settings keep the same values, plus From, which is the pay day minus seven
            // days.
            Assert.Equal($"{payDay:yyyy-MM-dd} Weekly {payDay.AddDays(-7):yyyy-MM-dd}", $"{AppSettings.LastCreditDate} {AppSettings.IncomeRecurrance} {AppSettings.From}");
            Assert.Empty(FormsAlerts.Shown);
        }

        [Fact]
        public async Task WithNoAccountsLinkedTheScreensShowTheirEmptyStateAndNoError()
        {
            await TestApp.ToMainThread();
            await Start(linkAccounts: false);
            var summary = ((SummaryPage)TestApp.CurrentPage).ViewModel;
            TestApp.WaitUntil(() => summary.IsLoaded == 1);
            // With no accounts, Summary offers to link accounts, shows no transactions and has no
            // financial section.
            Assert.True(summary.ShowGoToLinkAccount && summary.ShowNoTransaction && !summary.HasFinancialSection);
            Assert.StartsWith("Press me to connect your accounts", summary.AccountsTutorialMessage);

            var financial = Open<FinancialPage>(Menu.VisualizeMenus[0].ShowDetailCommand).ViewModel;
            TestApp.WaitUntil(() => financial.IsNoData);
            var spending = Open<ExpenseVisualisationPage>(Menu.GoToSpendingVisualisationCommand).ViewModel;
            TestApp.WaitUntil(() => spending.IsNoData);
            var cashflow = Open<CashflowByCategoryPage>(Menu.GoToCashflowByCategoryCommand).ViewModel;
            TestApp.WaitUntil(() => cashflow.IsNoData);
            // All three screens fall back to the same tutorial text, which points to the side
            // menu.
            Assert.All(new[] { financial.TutorialMessage, spending.TutorialMessage, cashflow.TutorialMessage }, m => Assert.StartsWith("Slide the menu from the left", m));
            Assert.Empty(FormsAlerts.Shown);
        }

        /// <summary>
        /// Casts the dashboard's master page; it throws if the master is not a MenuPage.
        /// </summary>
        private static MenuViewModel Menu => ((MenuPage)TestApp.Dashboard.Master).ViewModel;

        /// <summary>A new user's dashboard once it has synced the user's filter: the month to today.</summary>
        private static async Task Start(bool linkAccounts = true)
        {
            await TestApp.StartAtDashboard(linkAccounts);
            // The sync is done once the stored frequency is Monthly and the end date is today in
            // UTC, written as yyyy-MM-dd. Clearing the alerts afterwards leaves each test with
            // only its own.
            TestApp.WaitUntil(() => AppSettings.IncomeRecurrance == "Monthly" && AppSettings.To == DateTime.UtcNow.ToString("yyyy-MM-dd"));
            FormsAlerts.Clear();
        }

        /// <summary>
        /// Runs the command and waits for a page of type T; the cast is checked before it is done,
        /// so it cannot fail.
        /// </summary>
        private static T Open<T>(ICommand command) where T : Page
        {
            command.Execute(null);
            TestApp.WaitUntil(() => TestApp.CurrentPage is T);
            return (T)TestApp.CurrentPage;
        }

        /// <summary>
        /// Reads the Y values of the first series only, and expects its ItemsSource to be a
        /// List&lt;DataPoint&gt;.
        /// </summary>
        private static IEnumerable<double> Points(SfChart chart) => ((List<DataPoint>)chart.Series[0].ItemsSource).Select(p => p.YValue);

        /// <summary>
        /// Adds the English ordinal suffix and then the month abbreviation: day 12 gives 12 / 10 ==
        /// 1, so "th"; day 22 gives 22 % 10 == 2, so "nd"; day 3 gives "rd".
        /// </summary>
        private static string Day(DateTime date) =>
            date.Day + (date.Day / 10 == 1 ? "th" : (date.Day % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" }) + date.ToString(" MMM");
    }
}
