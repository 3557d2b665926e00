/*
 * Exercises YodleeRepository and the account toggle in UserPreferencesRepository against the test
 * API server. Each test signs in a fresh user and links the first provider before reading, so both
 * tests start from the same two accounts and one transaction summary. The second test then hides
 * one account and finally unlinks it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Commands;
using BrareRix.Models;
using BrareRix.Repositories;
using Xunit;

namespace BrareRix.Tests
{
    /// <summary>Figures come from ApiServer.BankData; the default filter spans the last 30 days.</summary>
    public class BankRepositoryTests
    {
        /// <summary>
        /// Asserts the summary response holds exactly one entry and returns its value, so a missing
        /// or second entry fails the test.
        /// </summary>
        private static async Task<YodleeTransactionSummary> Summary() =>
            Assert.Single((await new YodleeRepository().GetTransactions()).Succeeded().Transaction).Value;

        /// <summary>
        /// Reduces each category group of the given type to (category, total, item count) so a
        /// whole list compares with one Assert.Equal.
        /// </summary>
        private static object[] Groups(YodleeTransactionSummary summary, TransactionType type) =>
            summary.Transactions[type].Select(g => (object)(g.Category, g.TotalValue, g.Items.Count)).ToArray();

        [Fact]
        public async Task LinkedProviderGivesItsAccountsAndTheirTransactionSummary()
        {
            await ApiServer.SignInNewUser();
            await ApiServer.LinkFirstProvider();

            var accounts = (await new YodleeRepository().GetAccounts()).Account;
            Assert.Equal(new object[] { (7001L, "Test Bank", 1000.5, true), (7002L, "Test Bank", 5000.0, true) },
                accounts.Select(a => (object)(a.Id, a.ProviderName, a.Value, a.IsActive)).ToArray());

            var summary = await Summary();
            // The balance 6000.5 is 1000.5 + 5000.0 from both accounts, and the saving potential
            // 2720 is income 3000 less expenses of 200 + 80.
            Assert.Equal(("AUD", 6000.5, 2720.0), (summary.Currency, summary.CummulativeBalance, summary.SavingPotential));
            Assert.Equal(new object[] { ("Groceries", 200.0, 2), ("Transport", 80.0, 2) }, Groups(summary, TransactionType.Expense));
            Assert.Equal(new object[] { ("Salary", 3000.0, 2) }, Groups(summary, TransactionType.Income));
        }

        [Fact]
        public async Task HiddenAccountLeavesTheSummaryAndUnlinkedOneTheList()
        {
            await ApiServer.SignInNewUser();
            await ApiServer.LinkFirstProvider();
            var yodlee = new YodleeRepository();
            var saver = (await yodlee.GetAccounts()).Account.Single(a => a.Id == 7002);

            // The answer suggests a filter from the pay credits: the latest 2 days ago, 14 days apart.
            var toggled = (await new UserPreferencesRepository().ToggleAccountState(new ToggleAccountStateCommand { Account = saver, State = false })).Succeeded();
            Assert.Equal((DateTime.UtcNow.Date.AddDays(-2).ToString("yyyy-MM-dd"), "Fortnightly"), (toggled.Filter.LastCreditDate, toggled.Filter.Recurrance));
            // Hiding keeps the account in the list and only marks it inactive; the summary below
            // is what drops it.
            Assert.False((await yodlee.GetAccounts()).Account.Single(a => a.Id == 7002).IsActive);
            var summary = await Summary();
            // With 7002 hidden, the balance is only 7001's 1000.5 and Transport drops from 80 over
            // 2 items to 30 over 1, so the saving potential is 3000 − (200 + 30) = 2770.
            Assert.Equal((1000.5, 2770.0), (summary.CummulativeBalance, summary.SavingPotential));
            Assert.Equal(new object[] { ("Groceries", 200.0, 2), ("Transport", 30.0, 1) }, Groups(summary, TransactionType.Expense));

            (await yodlee.UnlinkAccount(new YodleeUnlinkAccountCommandV2 { Account = new YodleeAccountViewModel { Id = saver.Id, ProviderAccountId = saver.ProviderAccountId } })).Succeeded();
            // Only unlinking removes the account from the list itself.
            Assert.Equal(new[] { 7001L }, (await yodlee.GetAccounts()).Account.Select(a => a.Id));
        }
    }
}
