// Stand-in for the BrareRix REST API server, which can't be had. This file serves the dreams
// (saving goals kept in a priority queue) and the budgets (spending limits whose statistics are
// computed from the bank data), with their "notified" marks.

using System.Globalization;
using System.Text.Json;

namespace BrareRix.ApiServer;

/// <summary>
/// Add sends Name; an update may send Title.
/// </summary>
public class DreamRequest
{
    public int? Id { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public decimal? Cost { get; set; }
    public string TargetDate { get; set; }
    public string Category { get; set; }
    public string Description { get; set; }
}

public class PriorityRequest
{
    public PriorityChange Dream { get; set; }
}

public class PriorityChange
{
    public int Id { get; set; }
    public int NewPriority { get; set; }
    public int OldPriority { get; set; }
}

public class IdsRequest
{
    public int[] Ids { get; set; }
}

public class NotifiedRequest
{
    public Dictionary<string, JsonElement> NotifiedDreams { get; set; }
    public Dictionary<string, JsonElement> NotifiedBudgets { get; set; }
}

/// <summary>Accounts and Categories come as JSON text such as "[3,7]" (BudgetVm); arrays are read too.</summary>
public class BudgetRequest
{
    public string Id { get; set; }
    public string Name { get; set; }
    public decimal? Amount { get; set; }
    public string Date { get; set; }
    public Recurrence? DurationType { get; set; }
    public JsonElement? Accounts { get; set; }
    public JsonElement? Categories { get; set; }
    public bool ResetIsEceeded { get; set; }
}

public static class PlanEndpoints
{
    public static void Map(RouteGroupBuilder authorized, Store store)
    {
        authorized.MapPost("/api/dream", async (HttpContext http) =>
        {
            var user = Reply.User(http);
            var dream = new Dream { Id = (int)store.NextId(), DateCreated = DateTime.UtcNow, Category = "", Description = "" };
            var error = Apply(dream, await Reply.ReadBody<DreamRequest>(http), true);
            if (error != null)
            {
                return Reply.Fail(error);
            }
            dream.Priority = user.Dreams.Count(d => !d.IsComplete) + 1;
            user.Dreams.Add(dream);
            return Reply.Ok(new { Dream = ToWire(dream, user) }, "Dream added");
        });

        authorized.MapPut("/api/dream", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<DreamRequest>(http);
            var user = Reply.User(http);
            var dream = user.Dreams.FirstOrDefault(d => d.Id == body?.Id);
            if (dream == null)
            {
                return Reply.Fail($"Dream {body?.Id} not found", 404);
            }
            var changed = (Dream)dream.Clone();
            var error = Apply(changed, body, false);
            if (error != null)
            {
                return Reply.Fail(error);
            }
            user.Dreams[user.Dreams.IndexOf(dream)] = changed;
            return Reply.Ok(new { Dream = ToWire(changed, user) }, "Dream updated");
        });

        // filter: 0 All, 1 Completed, 2 Current; order: 0 Ascending, 1 Descending, by priority.
        // Current dreams come first; completed ones follow, latest first.
        authorized.MapGet("/api/dream/{filter}/{order}", (HttpContext http, string filter, string order) =>
        {
            if (!Enum.TryParse<DreamFilter>(filter, true, out var f) || !Enum.IsDefined(f)
                || !Enum.TryParse<DreamOrder>(order, true, out var o) || !Enum.IsDefined(o))
            {
                return Reply.Fail($"Unknown filter or order {filter}/{order}", 404);
            }
            var user = Reply.User(http);
            var dreams = user.Dreams.Where(d => f == DreamFilter.All || d.IsComplete == (f == DreamFilter.Completed));
            var current = dreams.Where(d => !d.IsComplete);
            current = o == DreamOrder.Ascending ? current.OrderBy(d => d.Priority) : current.OrderByDescending(d => d.Priority);
            var done = dreams.Where(d => d.IsComplete).OrderByDescending(d => d.CompletedOn);
            return Reply.Ok(new { Dreams = current.Concat(done).Select(d => ToWire(d, user)).ToList() });
        });

        authorized.MapPut("/api/dream/priority", async (HttpContext http) =>
        {
            var change = (await Reply.ReadBody<PriorityRequest>(http))?.Dream;
            if (change == null)
            {
                return Reply.Fail("The dream and its new priority are required");
            }
            var user = Reply.User(http);
            var queue = user.Dreams.Where(d => !d.IsComplete).OrderBy(d => d.Priority).ToList();
            var dream = queue.FirstOrDefault(d => d.Id == change.Id);
            if (dream == null)
            {
                return Reply.Fail($"Dream {change.Id} is not a current dream", 404);
            }
            if (change.OldPriority != 0 && change.OldPriority != dream.Priority)
            {
                return Reply.Fail("The dream's priority has changed meanwhile; refresh and try again", 409);
            }
            if (change.NewPriority < 1 || change.NewPriority > queue.Count)
            {
                return Reply.Fail($"The priority must be between 1 and {queue.Count}");
            }
            queue.Remove(dream);
            queue.Insert(change.NewPriority - 1, dream);
            Renumber(queue, dream);
            return Reply.Ok(null, "Priority changed");
        });

        authorized.MapPut("/api/dream/complete", async (HttpContext http) =>
        {
            var ids = (await Reply.ReadBody<IdsRequest>(http))?.Ids;
            if (ids == null || ids.Length == 0)
            {
                return Reply.Fail("Ids are required");
            }
            var user = Reply.User(http);
            var missing = ids.Where(id => !user.Dreams.Any(d => d.Id == id && !d.IsComplete)).ToList();
            if (missing.Count > 0)
            {
                return Reply.Fail($"Not current dreams: {string.Join(", ", missing)}", 404);
            }
            foreach (var dream in user.Dreams.Where(d => ids.Contains(d.Id)))
            {
                dream.IsComplete = true;
                dream.CompletedOn = DateTime.UtcNow;
                dream.DateModified = DateTime.UtcNow;
                dream.Priority = 0;
            }
            Renumber(user.Dreams.Where(d => !d.IsComplete).OrderBy(d => d.Priority).ToList(), null);
            return Reply.Ok(null, "Dream completed");
        });

        authorized.MapDelete("/api/dream/{id:long}", (HttpContext http, long id) =>
        {
            var user = Reply.User(http);
            if (user.Dreams.RemoveAll(d => d.Id == id) == 0)
            {
                return Reply.Fail($"Dream {id} not found", 404);
            }
            Renumber(user.Dreams.Where(d => !d.IsComplete).OrderBy(d => d.Priority).ToList(), null);
            return Reply.Ok(null, "Dream deleted");
        });

        authorized.MapPut("/api/dream/notified", async (HttpContext http) =>
        {
            var marks = (await Reply.ReadBody<NotifiedRequest>(http))?.NotifiedDreams;
            var user = Reply.User(http);
            return Mark(marks, id => user.Dreams.FirstOrDefault(d => d.Id.ToString() == id),
                (dream, percent) => dream.NotifiedPercentage = Math.Max(dream.NotifiedPercentage, percent), "dream");
        });

        authorized.MapPost("/api/budget", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<BudgetRequest>(http);
            var user = Reply.User(http);
            if (user.Budgets.Count >= store.BudgetLimit(user))
            {
                var limit = store.BudgetLimit(user);
                return Reply.Fail($"You've reached the limit of {limit} budgets, purchase a subscription to add more budgets", 403);
            }
            var budget = new Budget { Id = store.NextId() };
            var error = Apply(budget, body, user, store.Bank);
            if (error != null)
            {
                return Reply.Fail(error);
            }
            user.Budgets.Add(budget);
            return Reply.Ok(new { Budget = ToWire(budget, user, store.Bank) }, "Budget added");
        });

        authorized.MapPut("/api/budget", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<BudgetRequest>(http);
            var user = Reply.User(http);
            var budget = user.Budgets.FirstOrDefault(b => b.Id.ToString() == body?.Id);
            if (budget == null)
            {
                return Reply.Fail($"Budget {body?.Id} not found", 404);
            }
            var changed = new Budget { Id = budget.Id, NotifiedPercentage = budget.NotifiedPercentage };
            var error = Apply(changed, body, user, store.Bank);
            if (error != null)
            {
                return Reply.Fail(error);
            }
            if (body.ResetIsEceeded)
            {
                changed.NotifiedPercentage = 0;
            }
            user.Budgets[user.Budgets.IndexOf(budget)] = changed;
            return Reply.Ok(new { Budget = ToWire(changed, user, store.Bank) }, "Budget updated");
        });

        authorized.MapGet("/api/budget", (HttpContext http) =>
        {
            var user = Reply.User(http);
            return Reply.Ok(new { Budgets = user.Budgets.Select(b => ToWire(b, user, store.Bank)).ToList() });
        });

        authorized.MapDelete("/api/budget/{id}", (HttpContext http, string id) =>
        {
            return Reply.User(http).Budgets.RemoveAll(b => b.Id.ToString() == id) == 0
                ? Reply.Fail($"Budget {id} not found", 404)
                : Reply.Ok(null, "Budget deleted");
        });

        authorized.MapPut("/api/budget/notified", async (HttpContext http) =>
        {
            var marks = (await Reply.ReadBody<NotifiedRequest>(http))?.NotifiedBudgets;
            var user = Reply.User(http);
            return Mark(marks, id => user.Budgets.FirstOrDefault(b => b.Id.ToString() == id),
                (budget, percent) => budget.NotifiedPercentage = Math.Max(budget.NotifiedPercentage, percent), "budget");
        });
    }

    /// <summary>Copies the request into the dream; a new one needs every field. Answers the problem, or null.</summary>
    private static string Apply(Dream dream, DreamRequest body, bool isNew)
    {
        var title = body?.Name ?? body?.Title;
        var cost = body?.Cost;
        var date = body?.TargetDate;
        var target = dream.TargetDate;
        if ((isNew || title != null) && string.IsNullOrWhiteSpace(title))
        {
            return "Title is required";
        }
        if ((isNew || cost != null) && cost is not > 0)
        {
            return "The cost must be greater than 0";
        }
        if ((isNew || date != null) && !TryDate(date, out target))
        {
            return "TargetDate must be a date";
        }
        dream.Title = title?.Trim() ?? dream.Title;
        dream.Cost = cost ?? dream.Cost;
        dream.TargetDate = target;
        dream.Category = body.Category ?? dream.Category;
        dream.Description = body.Description ?? dream.Description;
        dream.DateModified = DateTime.UtcNow;
        return null;
    }

    private static bool TryDate(string text, out DateTime date) => DateTime.TryParse(text, CultureInfo.InvariantCulture,
        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date);

    /// <summary>Priorities 1..n in queue order; the moved dream is marked modified.</summary>
    private static void Renumber(List<Dream> queue, Dream moved)
    {
        for (var i = 0; i < queue.Count; i++)
        {
            if (queue[i].Priority != i + 1 || queue[i] == moved)
            {
                queue[i].Priority = i + 1;
                queue[i].DateModified = DateTime.UtcNow;
            }
        }
    }

    /// <summary>Marks {percentage: id}; nothing is marked if any id or percentage is unknown.</summary>
    private static IResult Mark<T>(Dictionary<string, JsonElement> marks, Func<string, T> find, Action<T, double> mark,
        string kind) where T : class
    {
        if (marks == null || marks.Count == 0)
        {
            return Reply.Fail($"No {kind} to mark");
        }
        var found = new List<(T Item, double Percent)>();
        foreach (var (key, value) in marks)
        {
            var id = value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            var item = find(id);
            if (item == null || !double.TryParse(key, NumberStyles.Float, CultureInfo.InvariantCulture, out var percent))
            {
                return Reply.Fail($"Unknown {kind} {id} or percentage {key}", 404);
            }
            found.Add((item, percent));
        }
        found.ForEach(f => mark(f.Item, f.Percent));
        return Reply.Ok(null, $"{found.Count} {kind}(s) marked notified");
    }

    /// <summary>Copies a checked request into the budget; answers the first problem found, or null.</summary>
    private static string Apply(Budget budget, BudgetRequest body, User user, BankData bank)
    {
        if (string.IsNullOrWhiteSpace(body?.Name))
        {
            return "Please enter a budget name";
        }
        if (body.Amount is not > 0)
        {
            return "Please enter an amount greater than 0";
        }
        if (body.DurationType is not { } duration || !Enum.IsDefined(duration))
        {
            return "durationType must be 0 Weekly, 1 Fortnightly, 2 Monthly or 3 Quarterly";
        }
        var start = DateTime.UtcNow;
        if (body.Date != null && !TryDate(body.Date, out start))
        {
            return "date must be a date";
        }
        var accounts = Ids(body.Accounts);
        if (accounts == null || accounts.Count == 0 || accounts.Any(id => !user.Accounts.ContainsKey(id)))
        {
            return "Please select at-least 1 linked account";
        }
        var categories = Ids(body.Categories);
        if (categories == null || categories.Count == 0 || categories.Any(id => !bank.CategoriesById.ContainsKey(id)))
        {
            return "Please select at-least 1 known category";
        }
        budget.Name = body.Name.Trim();
        budget.Amount = body.Amount.Value;
        budget.Duration = duration;
        budget.StartDate = start;
        budget.Accounts = accounts.Distinct().ToList();
        budget.Categories = categories.Distinct().ToList();
        return null;
    }

    private static List<long> Ids(JsonElement? element)
    {
        try
        {
            return element switch
            {
                { ValueKind: JsonValueKind.String } e => JsonSerializer.Deserialize<List<long>>(e.GetString() ?? ""),
                { ValueKind: JsonValueKind.Array } e => e.Deserialize<List<long>>(),
                _ => null
            };
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static object ToWire(Dream d, User user) => new
    {
        d.Id,
        d.Title,
        d.Cost,
        d.TargetDate,
        d.Category,
        d.Description,
        d.DateCreated,
        d.DateModified,
        EmailId = user.Email,
        d.Priority,
        d.CompletedOn,
        d.IsComplete,
        d.NotifiedPercentage
    };

    private static object ToWire(Budget b, User user, BankData bank) => new
    {
        Id = b.Id.ToString(CultureInfo.InvariantCulture),
        b.Name,
        Accounts = JsonSerializer.Serialize(b.Accounts),
        Categories = JsonSerializer.Serialize(b.Categories),
        Statistics = Finance.Statistics(b, user, bank),
        b.NotifiedPercentage
    };
}
