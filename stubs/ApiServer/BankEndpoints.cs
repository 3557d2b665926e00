// Stand-in for the BrareRix REST API server, which can't be had. This file serves the bank-data
// endpoints (/api/yodlee: aggregator user, sessions, the fastlink page and its form post, linked
// accounts, categories, transactions) and the preferences (finance filter, account toggle).

using System.Globalization;
using System.Net;
using System.Text;

namespace BrareRix.ApiServer;

public class AccountRef
{
    public long Id { get; set; }
}

public class AccountStateRequest
{
    public AccountRef Account { get; set; }
    public bool State { get; set; }
}

public class TransactionChange
{
    public long CategoryId { get; set; }
    public string CategorySource { get; set; }
    public string Container { get; set; }
}

public class UpdateTransactionRequest
{
    public string UserId { get; set; }
    public long TransactionId { get; set; }
    public TransactionChange Transaction { get; set; }
}

public class FilterRequest
{
    public string LastCreditDate { get; set; }
    public Recurrence? Recurrance { get; set; }
}

public static class BankEndpoints
{
    public static void Map(RouteGroupBuilder open, RouteGroupBuilder authorized, Store store)
    {
        var bank = store.Bank;

        authorized.MapPost("/api/yodlee/user/register", (HttpContext http) =>
        {
            var user = Reply.User(http);
            var fresh = !user.AggregatorRegistered;
            Register(user);
            return Reply.Ok(new { UserSession = user.AggregatorSession },
                fresh ? "Registered with the bank-data aggregator" : "Already registered with the bank-data aggregator");
        });

        authorized.MapPut("/api/yodlee/user/unregister", (HttpContext http) =>
        {
            var user = Reply.User(http);
            if (!user.AggregatorRegistered)
            {
                return Reply.Fail("Not registered with the bank-data aggregator", 404);
            }
            user.AggregatorRegistered = false;
            user.AggregatorSession = null;
            user.FastlinkToken = null;
            user.Accounts.Clear();
            user.ProviderAccountIds.Clear();
            user.CategoryOverrides.Clear();
            return Reply.Ok(null, "Unregistered; every linked account was removed");
        });

        authorized.MapGet("/api/yodlee/cobrand/session", () => Reply.Ok(new { CobrandSession = store.CobrandSession }));

        authorized.MapGet("/api/yodlee/user/session", (HttpContext http) =>
        {
            var user = Reply.User(http);
            return user.AggregatorRegistered
                ? Reply.Ok(new { UserSession = user.AggregatorSession, CobrandSession = store.CobrandSession })
                : Reply.Fail("Not registered with the bank-data aggregator", 404);
        });

        // The page is loaded into the app's web view as a string, so its form posts to an
        // absolute address: the one this request came in on.
        authorized.MapGet("/api/yodlee/user/fastlink/{locale}", (HttpContext http, string locale) =>
        {
            if (locale.Length > 16 || !locale.All(c => char.IsLetter(c) || c == '_' || c == '-'))
            {
                return Reply.Fail($"Unknown locale {locale}");
            }
            var user = Reply.User(http);
            Register(user);
            user.FastlinkToken = Store.NewToken();
            user.FastlinkExpires = DateTime.UtcNow.AddMinutes(30);
            var action = $"{http.Request.Scheme}://{http.Request.Host}{http.Request.PathBase}/fastlink/link";
            return Reply.Ok(new { FastLinkPageAsHtml = FastlinkPage(user, bank, locale, action) });
        });

        open.MapPost("/fastlink/link", async (HttpContext http) =>
        {
            if (!http.Request.HasFormContentType)
            {
                return Html(400, "Nothing to link", "The form was not sent.");
            }
            var form = await http.Request.ReadFormAsync();
            var user = store.FindByFastlinkToken(form["token"].ToString());
            if (user == null)
            {
                return Html(401, "This page has expired", "Open the link page again from the app.");
            }
            var provider = bank.Providers.FirstOrDefault(p => p.Id == form["providerId"].ToString());
            if (provider == null)
            {
                return Html(400, "Choose a bank", "No bank was chosen, or it is not one of those listed.");
            }
            if (!user.ProviderAccountIds.TryGetValue(provider.Id, out var providerAccountId))
            {
                providerAccountId = store.NextId();
                user.ProviderAccountIds[provider.Id] = providerAccountId;
            }
            var added = provider.Accounts.Where(a => !user.Accounts.ContainsKey(a.Id)).ToList();
            foreach (var account in added)
            {
                user.Accounts[account.Id] = new LinkedAccount { AccountId = account.Id, ProviderAccountId = providerAccountId };
            }
            var list = $"<ul>{string.Concat(provider.Accounts.Select(a => $"<li>{E(a.Name)} {E(a.Number)}</li>"))}</ul>"
                + "<p>You can close this page.</p>";
            return added.Count == 0
                ? Html(200, $"{E(provider.Name)} is already linked", list, true)
                : Html(200, $"{E(provider.Name)} linked", $"{added.Count} account(s) linked:{list}", true);
        });

        authorized.MapGet("/api/yodlee/user/accounts", (HttpContext http) =>
        {
            var user = Reply.User(http);
            var accounts = user.Accounts.Values
                .Where(l => bank.AccountsById.ContainsKey(l.AccountId))
                .OrderBy(l => l.ProviderAccountId).ThenBy(l => l.AccountId)
                .Select(l => ToWire(bank.AccountsById[l.AccountId], l)).ToList();
            return Reply.Ok(new { Account = accounts });
        });

        authorized.MapDelete("/api/yodlee/user/account/unlink", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<AccountStateRequest>(http);
            var user = Reply.User(http);
            if (body?.Account == null || !user.Accounts.Remove(body.Account.Id, out var link))
            {
                return Reply.Fail("The account is not linked", 404);
            }
            if (!user.Accounts.Values.Any(a => a.ProviderAccountId == link.ProviderAccountId))
            {
                var provider = user.ProviderAccountIds.First(p => p.Value == link.ProviderAccountId).Key;
                user.ProviderAccountIds.Remove(provider);
            }
            return Reply.Ok(null, "Account unlinked");
        });

        authorized.MapPut("/api/preferences/toggle/account", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<AccountStateRequest>(http);
            var user = Reply.User(http);
            if (body?.Account == null || !user.Accounts.TryGetValue(body.Account.Id, out var link))
            {
                return Reply.Fail("The account is not linked", 404);
            }
            link.IsActive = body.State;
            var (date, recurrence) = Finance.Suggest(user, bank);
            return Reply.Ok(new
            {
                Filter = FilterWire(date, recurrence),
                Account = ToWire(bank.AccountsById[link.AccountId], link)
            }, body.State ? "Account active" : "Account hidden");
        });

        authorized.MapGet("/api/preferences/finance/filter", (HttpContext http) =>
        {
            var user = Reply.User(http);
            return Reply.Ok(new { Filter = FilterWire(user.LastCreditDate ?? Store.Today, user.Recurrence) });
        });

        authorized.MapPut("/api/preferences/finance/filter", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<FilterRequest>(http);
            if (body == null)
            {
                return Reply.Fail("LastCreditDate and Recurrance (a number or name) are required");
            }
            if (!DateTime.TryParse(body.LastCreditDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return Reply.Fail("LastCreditDate must be a date such as 2026-01-31");
            }
            if (date.Date > Store.Today.AddDays(1))
            {
                return Reply.Fail("The last credit date can't be in the future");
            }
            var recurrence = body.Recurrance ?? Recurrence.Monthly;
            if (!Enum.IsDefined(recurrence))
            {
                return Reply.Fail($"Unknown recurrence {(int)recurrence}");
            }
            var user = Reply.User(http);
            user.LastCreditDate = date.Date;
            user.Recurrence = recurrence;
            return Reply.Ok(new { Filter = FilterWire(date.Date, recurrence) }, "Finance filter saved");
        });

        authorized.MapGet("/api/yodlee/transaction/categories", () => Reply.Ok(new
        {
            TransactionCategory = bank.Categories.Select(c => new { c.Id, Category = c.Name }).ToList()
        }));

        authorized.MapGet("/api/yodlee/transaction", (HttpContext http) =>
        {
            var user = Reply.User(http);
            var (from, to) = Finance.FilterWindow(user);
            return TransactionsReply(user, bank, from, to);
        });

        // With a recurrence the window is that period up to today (CashflowByCategoryViewModel).
        authorized.MapGet("/api/yodlee/transaction/{recurrance}", (HttpContext http, string recurrance) =>
        {
            if (!TryRecurrence(recurrance, out var recurrence))
            {
                return Reply.Fail($"Unknown recurrence {recurrance}", 404);
            }
            return TransactionsReply(Reply.User(http), bank, Store.Today.AddDays(-Finance.Days(recurrence)), Store.Today);
        });

        authorized.MapPut("/api/yodlee/transaction", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<UpdateTransactionRequest>(http);
            if (body?.Transaction == null)
            {
                return Reply.Fail("The transaction and its new category are required");
            }
            var user = Reply.User(http);
            if (!string.IsNullOrEmpty(body.UserId) && body.UserId != user.Id)
            {
                return Reply.Fail("The user id does not match the signed-in user", 403);
            }
            if (!bank.AccountOfTransaction.TryGetValue(body.TransactionId, out var account)
                || !user.Accounts.ContainsKey(account.Id))
            {
                return Reply.Fail($"Transaction {body.TransactionId} is not in a linked account", 404);
            }
            if (!bank.CategoriesById.TryGetValue(body.Transaction.CategoryId, out var category))
            {
                return Reply.Fail($"Unknown category {body.Transaction.CategoryId}", 404);
            }
            var tx = account.Transactions.First(t => t.Id == body.TransactionId);
            if (tx.CategoryId == category.Id)
            {
                user.CategoryOverrides.Remove(tx.Id);
            }
            else
            {
                user.CategoryOverrides[tx.Id] = category.Id;
            }
            return Reply.Ok(null, $"Transaction moved to {category.Name}");
        });
    }

    private static IResult TransactionsReply(User user, BankData bank, DateTime from, DateTime to)
    {
        if (Finance.ActiveAccounts(user).Count == 0)
        {
            return Reply.Ok(new { Transaction = (object)null }, "No active accounts");
        }
        var summaries = Finance.Summaries(user, bank, from, to);
        return summaries == null
            ? Reply.Ok(new { Transaction = (object)null }, "No transactions")
            : Reply.Ok(new { Transaction = summaries });
    }

    private static void Register(User user)
    {
        user.AggregatorRegistered = true;
        user.AggregatorSession ??= Store.NewToken();
    }

    /// <summary>A recurrence by number (as the client sends it) or by name.</summary>
    private static bool TryRecurrence(string text, out Recurrence recurrence) =>
        Enum.TryParse(text, true, out recurrence) && Enum.IsDefined(recurrence);

    /// <summary>The recurrence goes by name: the client's FinanceFilter.Recurrance is a string.</summary>
    private static object FilterWire(DateTime date, Recurrence recurrence) => new
    {
        LastCreditDate = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        Recurrance = recurrence.ToString()
    };

    private static object ToWire(BankAccount a, LinkedAccount link) => new
    {
        a.Id,
        link.ProviderAccountId,
        ProviderId = a.Provider.Id,
        a.Type,
        a.Container,
        AccountNumber = a.Number,
        DisplayName = a.DisplayName ?? a.Name,
        Value = a.Balance,
        a.Currency,
        a.IsAsset,
        AccountName = a.Name,
        ProviderName = a.Provider.Name,
        link.IsActive
    };

    private static string E(string text) => WebUtility.HtmlEncode(text ?? "");

    private static string FastlinkPage(User user, BankData bank, string locale, string action)
    {
        var page = new StringBuilder();
        page.Append($"<!DOCTYPE html><html lang=\"{E(locale.Replace('_', '-'))}\"><head><meta charset=\"utf-8\">")
            .Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"><title>Link your bank</title>")
            .Append("<style>body{font-family:sans-serif;margin:16px}label{display:block;margin:8px 0;padding:8px;")
            .Append("border:1px solid #ccc;border-radius:6px}small{color:#666}button{padding:8px 24px}</style></head><body>")
            .Append("<h1>Link your bank</h1><p>Choose the bank whose accounts you want to link.</p>")
            .Append($"<form method=\"post\" action=\"{E(action)}\">")
            .Append($"<input type=\"hidden\" name=\"token\" value=\"{E(user.FastlinkToken)}\">");
        foreach (var provider in bank.Providers)
        {
            var accounts = string.Join(", ", provider.Accounts.Select(a =>
                E(a.Name) + (user.Accounts.ContainsKey(a.Id) ? " (linked)" : "")));
            page.Append($"<label><input type=\"radio\" name=\"providerId\" value=\"{E(provider.Id)}\" required> ")
                .Append($"{E(provider.Name)}<br><small>{accounts}</small></label>");
        }
        return page.Append("<button type=\"submit\">Link</button></form></body></html>").ToString();
    }

    private static IResult Html(int status, string title, string body, bool encodedBody = false) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head>"
        + $"<body style=\"font-family:sans-serif;margin:16px\"><h1>{title}</h1>"
        + $"<div>{(encodedBody ? body : E(body))}</div></body></html>",
        "text/html; charset=utf-8", Encoding.UTF8, status);
}
