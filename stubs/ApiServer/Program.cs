// Stand-in for the BrareRix REST API server, which can't be had: a small working replacement
// that the app's repositories (001_BrareRix/src/Repositories) talk to. State is kept in memory;
// the bank data comes from a JSON file named on the command line. Start it from the repo root:
//
//   dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080 --bank stubs/ApiServer/bankdata.json
//
// (that address is only the documented example). Optional settings, each "--name value":
// app-version (1.0.0), app-version-<platform number> (0 Android, 1 Api, 2 iOS, 3 Test),
// free-accounts (2), free-budgets (2), premium-accounts (10), premium-budgets (10),
// token-minutes (60, the access token's lifetime).
//
// Wire rules, as BaseRepository reads them: a success is HTTP 200 with IsSuccess true; a refused
// request (wrong password, unknown id, bad input) is HTTP 200 with IsSuccess false, Errors and
// Message, so the client can show the reason; a missing or bad bearer token is HTTP 401.

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using BrareRix.ApiServer;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args });
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var config = builder.Configuration;

var urls = config["urls"];
if (string.IsNullOrWhiteSpace(urls) || string.IsNullOrWhiteSpace(config["bank"]))
{
    Console.Error.WriteLine("usage: ApiServer --urls http://127.0.0.1:<port> --bank <bank-data.json> [--app-version x.y.z]");
    return 2;
}
foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
{
    if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)
        || !(uri.IsLoopback || uri.Host == "localhost"))
    {
        Console.Error.WriteLine($"Refusing to listen on {url}: only loopback addresses are allowed.");
        return 2;
    }
}

var options = new ServerOptions
{
    FreeAccounts = config.GetValue("free-accounts", 2),
    FreeBudgets = config.GetValue("free-budgets", 2),
    PremiumAccounts = config.GetValue("premium-accounts", 10),
    PremiumBudgets = config.GetValue("premium-budgets", 10),
    TokenMinutes = config.GetValue("token-minutes", 60),
    AppVersion = config["app-version"] ?? "1.0.0"
};
foreach (var platform in new[] { 0, 1, 2, 3 })
{
    if (config[$"app-version-{platform}"] is string version)
    {
        options.PlatformVersions[platform] = version;
    }
}

BankData bank;
try
{
    bank = BankData.Load(config["bank"], Store.Today);
}
catch (Exception ex) when (ex is IOException or JsonException or InvalidDataException or FormatException
    or UnauthorizedAccessException)
{
    Console.Error.WriteLine($"Cannot read the bank data file {config["bank"]}: {ex.Message}");
    return 2;
}

var store = new Store(options, bank);
var app = builder.Build();

// Requests are served one at a time, so handlers touch the store without further locking.
var open = app.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    await store.Gate.WaitAsync();
    try
    {
        return await next(context);
    }
    finally
    {
        store.Gate.Release();
    }
});
var authorized = open.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    var http = context.HttpContext;
    var header = http.Request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
    var session = store.FindByAccess(token);
    if (session == null)
    {
        http.Response.Headers.WWWAuthenticate = "Bearer";
        return Reply.Unauthorized();
    }
    http.Items["session"] = session;
    http.Items["user"] = store.FindById(session.UserId);
    return await next(context);
});

AccountEndpoints.Map(open, authorized, store);
BankEndpoints.Map(open, authorized, store);
PlanEndpoints.Map(authorized, store);

Console.WriteLine($"BrareRix API stand-in: {bank.Providers.Count} providers, {bank.AccountsById.Count} accounts, "
    + $"{bank.AccountOfTransaction.Count} transactions, {bank.Categories.Count} categories.");
app.Run();
return 0;

/// <summary>The answers in the shape BaseRepository reads, and the request body reader.</summary>
public static class Reply
{
    public static readonly JsonSerializerOptions Write = new()
    {
        PropertyNamingPolicy = null,
        DictionaryKeyPolicy = null,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static readonly JsonSerializerOptions Read = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Converters = { new JsonStringEnumConverter() }
    };

    public static User User(HttpContext http) => (User)http.Items["user"];

    public static Session Session(HttpContext http) => (Session)http.Items["session"];

    public static IResult Ok(object payload = null, string message = "Success") => Body(payload, true, message, 200, 200);

    /// <summary>A refusal: HTTP 200 so that the client reads Errors, Message and any payload.</summary>
    public static IResult Fail(string error, int code = 400, object payload = null) => Body(payload, false, error, code, 200);

    public static IResult Unauthorized() =>
        Body(null, false, "Authorization has been denied for this request.", 401, 401);

    private static IResult Body(object payload, bool success, string message, int code, int status)
    {
        var body = payload == null ? new JsonObject() : JsonSerializer.SerializeToNode(payload, Write).AsObject();
        body["IsSuccess"] = success;
        body["Errors"] = success ? new JsonArray() : new JsonArray(message);
        body["Message"] = message;
        body["ResponseStatusCode"] = code;
        return Results.Text(body.ToJsonString(Write), "application/json", statusCode: status);
    }

    /// <summary>The JSON body as T, or null when it is empty, "null" or not readable as T.</summary>
    public static async Task<T> ReadBody<T>(HttpContext http) where T : class
    {
        try
        {
            return await JsonSerializer.DeserializeAsync<T>(http.Request.Body, Read);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
