// Stand-in for the BrareRix REST API server, which can't be had. This file reads the bank data
// (what the real API gets from its bank-data aggregator) from the JSON file named on the command
// line, and computes from it what the app reads: transactions grouped into summaries, saving
// potential, the suggested finance filter and budget statistics.

using System.Globalization;
using System.Text.Json;

namespace BrareRix.ApiServer;

public class BankCategory
{
    public long Id { get; set; }
    public string Name { get; set; }
}

public class BankTransaction
{
    public long Id { get; set; }
    public int? DaysAgo { get; set; }
    public string Date { get; set; }
    public string Label { get; set; }
    public double Amount { get; set; }
    public long CategoryId { get; set; }
    public DateTime On;
}

public class BankAccount
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Number { get; set; }
    public string Type { get; set; } = "CHECKING";
    public string Container { get; set; } = "bank";
    public string Currency { get; set; } = "AUD";
    public double Balance { get; set; }
    public bool IsAsset { get; set; } = true;
    public List<BankTransaction> Transactions { get; set; } = new();
    public BankProvider Provider;
}

public class BankProvider
{
    public string Id { get; set; }
    public string Name { get; set; }
    public List<BankAccount> Accounts { get; set; } = new();
}

/// <summary>
/// The file: { "categories": [{id, name}], "providers": [{id, name, accounts: [{id, name,
/// displayName, number, type, container, currency, balance, isAsset, transactions: [{id, daysAgo
/// or date "yyyy-MM-dd", label, amount (negative = debit), categoryId}]}]}] }. Comments allowed.
/// A debt (isAsset false) has the amount owed as its balance.
/// </summary>
public class BankData
{
    public List<BankCategory> Categories { get; set; } = new();
    public List<BankProvider> Providers { get; set; } = new();
    public Dictionary<long, BankAccount> AccountsById = new();
    public Dictionary<long, BankCategory> CategoriesById = new();
    public Dictionary<long, BankAccount> AccountOfTransaction = new();

    public static BankData Load(string path, DateTime today)
    {
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        var data = JsonSerializer.Deserialize<BankData>(File.ReadAllText(path), options)
            ?? throw new InvalidDataException("The bank data file is empty");
        foreach (var category in data.Categories)
        {
            if (!data.CategoriesById.TryAdd(category.Id, category))
            {
                throw new InvalidDataException($"Category id {category.Id} appears twice");
            }
        }
        foreach (var provider in data.Providers)
        {
            foreach (var account in provider.Accounts)
            {
                account.Provider = provider;
                if (!data.AccountsById.TryAdd(account.Id, account))
                {
                    throw new InvalidDataException($"Account id {account.Id} appears twice");
                }
                foreach (var tx in account.Transactions)
                {
                    if (!data.CategoriesById.ContainsKey(tx.CategoryId))
                    {
                        throw new InvalidDataException($"Transaction {tx.Id} names unknown category {tx.CategoryId}");
                    }
                    if (!data.AccountOfTransaction.TryAdd(tx.Id, account))
                    {
                        throw new InvalidDataException($"Transaction id {tx.Id} appears twice");
                    }
                    tx.On = tx.DaysAgo.HasValue
                        ? today.AddDays(-tx.DaysAgo.Value)
                        : DateTime.ParseExact(tx.Date ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
            }
        }
        return data;
    }
}

/// <summary>A transaction as one user sees it: their category choice wins over the bank's.</summary>
public record TxView(BankTransaction Tx, BankAccount Account, long CategoryId, bool ByUser);

public static class Finance
{
    /// <summary>The client's Extensions.GetDays.</summary>
    public static int Days(Recurrence r) => r switch
    {
        Recurrence.Weekly => 7,
        Recurrence.Fortnightly => 14,
        Recurrence.Quarterly => 90,
        _ => 30
    };

    public static IEnumerable<TxView> Transactions(User user, BankData bank, IEnumerable<long> accountIds)
    {
        foreach (var id in accountIds)
        {
            if (!user.Accounts.ContainsKey(id) || !bank.AccountsById.TryGetValue(id, out var account))
            {
                continue;
            }
            foreach (var tx in account.Transactions.Where(t => t.On <= Store.Today))
            {
                var overridden = user.CategoryOverrides.TryGetValue(tx.Id, out var categoryId);
                yield return new TxView(tx, account, overridden ? categoryId : tx.CategoryId, overridden);
            }
        }
    }

    public static List<long> ActiveAccounts(User user) =>
        user.Accounts.Values.Where(a => a.IsActive).Select(a => a.AccountId).ToList();

    /// <summary>
    /// The finance filter's window, as the client's HelperClasses.GetFromDate builds it: it ends
    /// on the last credit date and spans one recurrence before it. Without a saved filter the
    /// last credit date is today, as in the client's AppSettings defaults.
    /// </summary>
    public static (DateTime From, DateTime To) FilterWindow(User user)
    {
        var to = user.LastCreditDate ?? Store.Today;
        return (to.AddDays(-Days(user.Recurrence)), to);
    }

    /// <summary>
    /// One summary per currency of the active accounts, keyed by currency code; null when no
    /// transaction falls in (from, to]. Expense and Income are always both present. The balance
    /// is what the assets hold less what the debts owe.
    /// </summary>
    public static Dictionary<string, object> Summaries(User user, BankData bank, DateTime from, DateTime to)
    {
        var accounts = ActiveAccounts(user).Where(bank.AccountsById.ContainsKey).Select(id => bank.AccountsById[id]).ToList();
        var inWindow = Transactions(user, bank, accounts.Select(a => a.Id)).Where(t => t.Tx.On > from && t.Tx.On <= to).ToList();
        if (inWindow.Count == 0)
        {
            return null;
        }
        var result = new Dictionary<string, object>();
        foreach (var currency in accounts.GroupBy(a => a.Currency))
        {
            var txs = inWindow.Where(t => t.Account.Currency == currency.Key).ToList();
            var income = Groups(txs.Where(t => t.Tx.Amount > 0), bank);
            var expense = Groups(txs.Where(t => t.Tx.Amount < 0), bank);
            result[currency.Key] = new
            {
                Currency = currency.Key,
                CummulativeBalance = Math.Round(currency.Sum(a => a.IsAsset ? a.Balance : -a.Balance), 2),
                SavingPotential = Math.Round(income.Sum(g => g.TotalValue) - expense.Sum(g => g.TotalValue), 2),
                Transactions = new Dictionary<string, object> { ["Expense"] = expense, ["Income"] = income }
            };
        }
        return result;
    }

    public record Group(string Category, double TotalValue, List<object> Items);

    /// <summary>Groups by category, largest total first; values are positive amounts.</summary>
    private static List<Group> Groups(IEnumerable<TxView> txs, BankData bank) => txs
        .GroupBy(t => t.CategoryId)
        .Select(g => new Group(
            bank.CategoriesById[g.Key].Name,
            Math.Round(g.Sum(t => Math.Abs(t.Tx.Amount)), 2),
            g.OrderByDescending(t => t.Tx.On).Select(t => (object)new
            {
                t.Tx.Label,
                Value = Math.Abs(t.Tx.Amount),
                t.Account.Currency,
                Date = t.Tx.On.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                t.CategoryId,
                CategorySource = t.ByUser ? "USER" : "SYSTEM",
                t.Tx.Id,
                t.Account.Container
            }).ToList()))
        .OrderByDescending(g => g.TotalValue)
        .ToList();

    /// <summary>
    /// The suggested filter: the pay credits are the credits of the active accounts over the
    /// last 180 days that reach 80% of the largest one. The last credit date is the latest of
    /// them, and the recurrence the one nearest the median gap between them. Without such
    /// credits the user's filter stands.
    /// </summary>
    public static (DateTime LastCreditDate, Recurrence Recurrence) Suggest(User user, BankData bank)
    {
        var current = (user.LastCreditDate ?? Store.Today, user.Recurrence);
        var credits = Transactions(user, bank, ActiveAccounts(user))
            .Where(t => t.Tx.Amount > 0 && t.Tx.On > Store.Today.AddDays(-180)).ToList();
        if (credits.Count == 0)
        {
            return current;
        }
        var largest = credits.Max(t => t.Tx.Amount);
        var dates = credits.Where(t => t.Tx.Amount >= largest * 0.8).Select(t => t.Tx.On).Distinct().OrderBy(d => d).ToList();
        var recurrence = user.Recurrence;
        if (dates.Count >= 2)
        {
            var gaps = dates.Zip(dates.Skip(1), (a, b) => (b - a).TotalDays).OrderBy(g => g).ToList();
            var median = gaps[gaps.Count / 2];
            recurrence = median <= 10 ? Recurrence.Weekly
                : median <= 22 ? Recurrence.Fortnightly
                : median <= 60 ? Recurrence.Monthly
                : Recurrence.Quarterly;
        }
        return (dates[^1], recurrence);
    }

    /// <summary>
    /// A budget's periods run from its start date in steps of its duration. The statistics are
    /// the expenses of its accounts and categories in the period holding today, against its
    /// amount; before the start date nothing is spent yet.
    /// </summary>
    public static object Statistics(Budget budget, User user, BankData bank)
    {
        var days = Days(budget.Duration);
        var start = budget.StartDate.Date;
        if (Store.Today > start)
        {
            start = start.AddDays((Store.Today - start).Days / days * days);
        }
        var end = start.AddDays(days);
        var spent = Transactions(user, bank, budget.Accounts)
            .Where(t => t.Tx.Amount < 0 && t.Tx.On >= start && t.Tx.On < end && budget.Categories.Contains(t.CategoryId))
            .Sum(t => (decimal)-t.Tx.Amount);
        return new
        {
            ThresholdValue = budget.Amount,
            CurrentValue = Math.Round(spent, 2),
            StartDate = DateTime.SpecifyKind(budget.StartDate, DateTimeKind.Utc),
            // The API spells the fortnight label "Forthnightly"; the budget screens map it back.
            DurationLabel = budget.Duration == Recurrence.Fortnightly ? "Forthnightly" : budget.Duration.ToString(),
            Consumption = budget.Amount <= 0 ? 0 : Math.Round((double)(spent / budget.Amount) * 100, 2)
        };
    }
}
