/*
 * Calls the dream, budget, user preference and subscription repositories straight against the API,
 * with no screens, signing in a new user at the start of each test. Each test writes an item,
 * reads it back through the list or get call, and checks that update, delete or cancel is
 * reflected in the next read. The budget test also links a provider first, because its statistics
 * are worked out from that provider's transactions.
 */
using System;
using System.Threading.Tasks;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.ViewModels;
using Xunit;

namespace BrareRix.Tests
{
    /// <summary>Dreams, budgets, the finance filter and subscriptions, sent as their view models send them.</summary>
    public class PlanRepositoriesTests
    {
        [Fact]
        public async Task DreamIsAddedListedUpdatedAndDeleted()
        {
            await ApiServer.SignInNewUser();
            var dreams = new DreamRepository();
            var target = DateTime.UtcNow.Date.AddDays(90);

            (await dreams.AddNewDream(new { Name = "Bike", Cost = 1200m, TargetDate = target.ToString("O"), Category = "Sport", Description = "", userId = AppSettings.GetUserInfo().UserName })).Succeeded();
            // A new user's only dream comes back with priority 1.
            var dream = Assert.Single((await dreams.GetDreams(DreamFilter.All, DreamOrder.Ascending)).Dreams);
            // The date read back is compared after ToUniversalTime, because the value returned may
            // not be in UTC.
            Assert.Equal(("Bike", 1200m, target, 1), (dream.Title, dream.Cost, dream.TargetDate.ToUniversalTime(), dream.Priority));

            // As EditDreamViewModel sends it.
            (await dreams.UpdateDream(new { dream.Id, Description = "Carbon frame", Title = "Road bike", TargetDate = target.AddDays(30).ToString("O"), Cost = 1500m, Category = "Sport" })).Succeeded();
            // The Current filter still returns the dream, because its target date is in the
            // future.
            dream = Assert.Single((await dreams.GetDreams(DreamFilter.Current, DreamOrder.Descending)).Dreams);
            Assert.Equal(("Road bike", 1500m, target.AddDays(30), "Carbon frame"), (dream.Title, dream.Cost, dream.TargetDate.ToUniversalTime(), dream.Description));

            (await dreams.DeleteDream(dream.Id)).Succeeded();
            Assert.Empty((await dreams.GetDreams(DreamFilter.All, DreamOrder.Ascending)).Dreams);
        }

        [Fact]
        public async Task BudgetStatisticsCountItsCategorysExpensesInTheCurrentPeriod()
        {
            await ApiServer.SignInNewUser();
            await ApiServer.LinkFirstProvider();
            var budgets = new BudgetRepository();

            // Groceries of both accounts in the month from 10 days ago: 120.50 + 79.50 of 400.
            (await budgets.AddBudget(new { name = "Food", amount = 400m, date = DateTime.UtcNow.Date.AddDays(-10).ToString("O"), durationType = (int)IncomeRecurrance.Monthly, accounts = "[7001,7002]", categories = "[1]" })).Succeeded();
            var budget = Assert.Single((await budgets.GetBudgets()).Budgets);
            // Consumption is the current value as a percentage of the threshold: 200 of 400 gives
            // 50.0. The duration comes back labelled by name.
            Assert.Equal(("Food", 400m, 200m, 50.0, "Monthly"), (budget.Name, budget.Statistics.ThresholdValue, budget.Statistics.CurrentValue, budget.Statistics.Consumption, budget.Statistics.DurationLabel));

            (await budgets.DeleteBudget(budget.Id)).Succeeded();
            Assert.Empty((await budgets.GetBudgets()).Budgets);
        }

        [Fact]
        public async Task FinanceFilterReadsBackAsPut()
        {
            await ApiServer.SignInNewUser();
            var preferences = new UserPreferencesRepository();
            // A date 16 days back is sent as a plain yyyy-MM-dd string, which must come back
            // unchanged.
            var lastCredit = DateTime.UtcNow.Date.AddDays(-16).ToString("yyyy-MM-dd");

            (await preferences.UpdateFinancialFilter(new UpdateFinancialFilterCommand { LastCreditDate = lastCredit, Recurrance = IncomeRecurrance.Fortnightly })).Succeeded();
            var filter = (await preferences.GetFinanceFilter()).Succeeded().Filter;
            // The frequency is sent as an enum but read back as its name.
            Assert.Equal((lastCredit, "Fortnightly"), (filter.LastCreditDate, filter.Recurrance));
        }

        [Fact]
        public async Task SubscriptionIsListedByStateThroughPurchaseAndCancel()
        {
            var login = await ApiServer.SignInNewUser();
            var subscriptions = new SubscriptionRepository();
            // A new user has no subscriptions in any state.
            Assert.Empty((await subscriptions.GetSubscriptionsAsync(SubscriptionStateType.All)).Succeeded().Subscriptions);

            var bought = (await subscriptions.PurchaseSubscriptionAsync(new PurchaseSubscriptionCommand { Name = "Premium", ProductId = "reality_monthly", StartedOn = DateTime.UtcNow, PayLoad = "{}", AllowRePurchase = true })).Succeeded().Subscription;
            // A purchase starts Active and belongs to the signed-in user.
            Assert.Equal((SubscriptionStateType.Active, login.Authentication.UserId), (bought.State, bought.UserId));
            Assert.Equal(bought.SubscriptionId, Assert.Single((await subscriptions.GetSubscriptionsAsync(SubscriptionStateType.Active)).Subscriptions).SubscriptionId);

            (await subscriptions.CancelSubscriptionAsync(new CancelSubscriptionCommand { SubscriptionId = bought.SubscriptionId })).Succeeded();
            // Cancelling removes the subscription from the Active list and puts the same id in the
            // Cancelled list.
            Assert.Empty((await subscriptions.GetSubscriptionsAsync(SubscriptionStateType.Active)).Subscriptions);
            Assert.Equal(bought.SubscriptionId, Assert.Single((await subscriptions.GetSubscriptionsAsync(SubscriptionStateType.Cancelled)).Subscriptions).SubscriptionId);

            // A check with an empty command reports "Unpaid".
            Assert.Equal("Unpaid", (await subscriptions.CheckGoogleStatusAsync(new CheckPurchaseStatusCommand())).Succeeded().Message);
        }
    }
}
