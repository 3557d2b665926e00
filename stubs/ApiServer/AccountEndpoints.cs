// Stand-in for the BrareRix REST API server, which can't be had. This file serves the account
// (register, login, logout, delete, forgotten password), the /token refresh grant, the profile,
// the app version and the subscriptions, all from the in-memory Store.

namespace BrareRix.ApiServer;

public class DeviceInfo
{
    public string Platform { get; set; }
    public string DeviceId { get; set; }
}

/// <summary>Login, register, forgotten password and profile bodies share these names.</summary>
public class AccountRequest
{
    public string Email { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string Phone { get; set; }
    public DeviceInfo Device { get; set; }
    public DeviceInfo PlatformInformation { get; set; }
    public LoginAction Action { get; set; }
    public AccountRequest Profile { get; set; }
}

public class SubscriptionRequest
{
    public string SubscriptionId { get; set; }
    public string Name { get; set; }
    public string ProductId { get; set; }
    public DateTime? StartedOn { get; set; }
    public SubscriptionSource Source { get; set; }
    public string PayLoad { get; set; }
    public bool AllowRePurchase { get; set; }
}

public static class AccountEndpoints
{
    public static void Map(RouteGroupBuilder open, RouteGroupBuilder authorized, Store store)
    {
        open.MapPost("/api/account/register", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<AccountRequest>(http);
            var email = body?.Email?.Trim();
            if (string.IsNullOrEmpty(email) || !email.Contains('@') || email.StartsWith('@') || email.EndsWith('@'))
            {
                return Reply.Fail("A valid email is required");
            }
            if (string.IsNullOrEmpty(body.Password) || body.Password.Length < 6)
            {
                return Reply.Fail("The password must be at least 6 characters long");
            }
            if (store.FindByEmail(email) != null)
            {
                return Reply.Fail($"An account is already registered with {email}", 409);
            }
            var user = store.AddUser(email, body.Password);
            if (!string.IsNullOrEmpty(body.PlatformInformation?.DeviceId))
            {
                user.DeviceId = body.PlatformInformation.DeviceId;
                user.Platform = body.PlatformInformation.Platform;
            }
            return Reply.Ok(new { UserId = user.Id, UserName = user.Email }, "Registered");
        });

        open.MapPost("/api/account/login", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<AccountRequest>(http);
            var user = store.FindByEmail(body?.Email ?? body?.UserName);
            if (user == null || !Store.CheckPassword(user, body.Password))
            {
                return Reply.Fail("The email or password is incorrect", 400, new { ActionResult = LoginAction.NoAction });
            }
            // The account is tied to one device. Signing in from another one is refused with
            // UpdatePlatformAndLogin until the client asks for that action, which moves the
            // account to the new device and ends the old device's sessions.
            var deviceId = body.Device?.DeviceId;
            if (!string.IsNullOrEmpty(deviceId))
            {
                if (!string.IsNullOrEmpty(user.DeviceId) && user.DeviceId != deviceId)
                {
                    if (body.Action != LoginAction.UpdatePlatformAndLogin)
                    {
                        var device = user.Platform ?? "device";
                        return Reply.Fail($"This account is in use on another {device}; sign in again to move it to this device",
                            409, new { ActionResult = LoginAction.UpdatePlatformAndLogin });
                    }
                    store.EndSessions(user);
                }
                user.DeviceId = deviceId;
                user.Platform = body.Device.Platform;
            }
            var session = store.StartSession(user, http.Request.Headers["client_id"].ToString());
            var current = Store.Current(user);
            return Reply.Ok(new
            {
                ActionResult = LoginAction.Login,
                Authentication = new { UserId = user.Id, UserName = user.Email, session.AccessToken, session.RefreshToken },
                Subscription = current == null ? null : Store.ToWire(current, user),
                SubscriptionScheme = store.Scheme(user)
            }, "Logged in");
        });

        // The OAuth refresh grant; failures get OAuth's own HTTP 400 answer.
        open.MapPost("/token", async (HttpContext http) =>
        {
            if (!http.Request.HasFormContentType)
            {
                return TokenError("invalid_request", "A form-encoded body is required");
            }
            var form = await http.Request.ReadFormAsync();
            if (form["grant_type"] != "refresh_token")
            {
                return TokenError("unsupported_grant_type", "Only grant_type=refresh_token is served");
            }
            var session = store.Refresh(form["refresh_token"].ToString(), form["client_id"].ToString());
            if (session == null)
            {
                return TokenError("invalid_grant", "The refresh token is invalid or has been used");
            }
            return Reply.Ok(new
            {
                access_token = session.AccessToken,
                refresh_token = session.RefreshToken,
                token_type = "bearer",
                expires_in = store.Options.TokenMinutes * 60,
                userName = store.FindById(session.UserId).Email
            });
        });

        open.MapPost("/api/account/password/forgot", async (HttpContext http) =>
        {
            var user = store.FindByEmail((await Reply.ReadBody<AccountRequest>(http))?.Email);
            return user == null
                ? Reply.Fail("No account is registered with this email", 404)
                : Reply.Ok(null, $"A link to reset the password has been sent to {user.Email}");
        });

        authorized.MapPost("/api/account/logout", (HttpContext http) =>
        {
            store.EndSession(Reply.Session(http));
            return Reply.Ok(null, "Logged out");
        });

        authorized.MapDelete("/api/account/delete", (HttpContext http) =>
        {
            store.RemoveUser(Reply.User(http));
            return Reply.Ok(null, "Your account and all its information have been deleted");
        });

        authorized.MapGet("/api/profile", (HttpContext http) => Reply.Ok(new { Profile = Profile(Reply.User(http), store) }));

        // The phone can be changed; the email stays the sign-in name.
        authorized.MapPut("/api/profile", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<AccountRequest>(http);
            var profile = body?.Profile ?? body;
            if (profile?.Phone == null)
            {
                return Reply.Fail("Phone is required");
            }
            var user = Reply.User(http);
            user.Phone = profile.Phone.Trim();
            return Reply.Ok(new { Profile = Profile(user, store) }, "Profile updated");
        });

        // 0 Android, 1 Api, 2 iOS, 3 Test (RealityInfrastructureType).
        authorized.MapGet("/api/infrastructure/version/{type:int}", (int type) => type < 0 || type > 3
            ? Reply.Fail($"Unknown platform {type}", 404)
            : Reply.Ok(new
            {
                Version = store.Options.PlatformVersions.GetValueOrDefault(type, store.Options.AppVersion),
                Type = type
            }));

        // Publishes a store release for a platform, as the app-version-<n> setting does at start;
        // a body without Version makes the platform answer app-version again.
        authorized.MapPut("/api/infrastructure/version/{type:int}", async (HttpContext http, int type) =>
        {
            var version = (await Reply.ReadBody<Dictionary<string, string>>(http))?
                .FirstOrDefault(p => p.Key.Equals("Version", StringComparison.OrdinalIgnoreCase)).Value;
            store.Options.PlatformVersions.Remove(type);
            if (version != null)
            {
                store.Options.PlatformVersions[type] = version;
            }
            return Reply.Ok(new { Version = version ?? store.Options.AppVersion, Type = type });
        });

        // The state goes by name (the client appends the enum's name) or by number.
        authorized.MapGet("/api/subscription/{state}", (HttpContext http, string state) =>
        {
            if (!Enum.TryParse<SubscriptionState>(state, true, out var filter) || !Enum.IsDefined(filter))
            {
                return Reply.Fail($"Unknown subscription state {state}", 404);
            }
            var user = Reply.User(http);
            Store.ExpireOverdue(user);
            var list = user.Subscriptions.Where(s => filter == SubscriptionState.All || s.State == filter)
                .OrderByDescending(s => s.StartedOn).Select(s => Store.ToWire(s, user)).ToList();
            return Reply.Ok(new { Subscriptions = list });
        });

        // One subscription runs at a time: a purchase replaces the running one. A product named
        // with "year" or "annual" lasts a year, "week" a week, any other a month.
        authorized.MapPost("/api/subscription/purchase", async (HttpContext http) =>
        {
            var body = await Reply.ReadBody<SubscriptionRequest>(http);
            if (string.IsNullOrWhiteSpace(body?.ProductId))
            {
                return Reply.Fail("Product Id is required");
            }
            var user = Reply.User(http);
            Store.ExpireOverdue(user);
            var active = user.Subscriptions.Where(s => s.State == SubscriptionState.Active).ToList();
            if (!body.AllowRePurchase && active.Any(s => s.ProductId == body.ProductId))
            {
                return Reply.Fail($"You are already subscribed to {body.ProductId}", 409);
            }
            active.ForEach(s => s.State = SubscriptionState.InActive);
            var started = (body.StartedOn ?? DateTime.UtcNow).ToUniversalTime();
            var product = body.ProductId.ToLowerInvariant();
            var subscription = new Subscription
            {
                SubscriptionId = "SUB-" + store.NextId(),
                Name = string.IsNullOrWhiteSpace(body.Name) ? body.ProductId : body.Name,
                ProductId = body.ProductId,
                Source = body.Source,
                State = SubscriptionState.Active,
                StartedOn = started,
                ExpiresOn = product.Contains("year") || product.Contains("annual") ? started.AddYears(1)
                    : product.Contains("week") ? started.AddDays(7) : started.AddMonths(1),
                PayLoad = body.PayLoad
            };
            user.Subscriptions.Add(subscription);
            Store.ExpireOverdue(user);
            return Reply.Ok(new { Subscription = Store.ToWire(subscription, user), SubscriptionScheme = store.Scheme(user) },
                "Subscription purchased");
        });

        authorized.MapPut("/api/subscription/cancel", async (HttpContext http) =>
        {
            var id = (await Reply.ReadBody<SubscriptionRequest>(http))?.SubscriptionId;
            var user = Reply.User(http);
            Store.ExpireOverdue(user);
            var subscription = user.Subscriptions.FirstOrDefault(s => s.SubscriptionId == id);
            if (subscription == null)
            {
                return Reply.Fail("Subscription not found", 404);
            }
            if (subscription.State != SubscriptionState.Active)
            {
                return Reply.Fail($"Subscription {subscription.SubscriptionId} is {subscription.State}", 409);
            }
            subscription.State = SubscriptionState.Cancelled;
            return Reply.Ok(new { Subscription = Store.ToWire(subscription, user) }, "Subscription cancelled");
        });

        // Ends the running subscription at once, whatever time is left.
        authorized.MapPut("/api/subscription/expire", (HttpContext http) =>
        {
            var user = Reply.User(http);
            Store.ExpireOverdue(user);
            var active = user.Subscriptions.Where(s => s.State == SubscriptionState.Active).ToList();
            if (active.Count == 0)
            {
                return Reply.Fail("There is no active subscription", 404);
            }
            foreach (var s in active)
            {
                s.State = SubscriptionState.Expired;
                s.ExpiresOn = DateTime.UtcNow;
            }
            return Reply.Ok(new { Subscriptions = active.Select(s => Store.ToWire(s, user)).ToList() }, "Subscription expired");
        });

        // The store receipt checks: no store can be asked here, so a receipt is never paid.
        foreach (var shop in new[] { "google", "apple" })
        {
            authorized.MapPut($"/api/subscription/{shop}/status", () =>
                Reply.Ok(new { IsPaid = false, Status = "Unpaid", Store = shop }, "Unpaid"));
        }
    }

    private static object Profile(User user, Store store) => new
    {
        user.Email,
        user.Phone,
        AvailableBalance = Math.Round(Finance.ActiveAccounts(user)
            .Where(store.Bank.AccountsById.ContainsKey).Sum(id => store.Bank.AccountsById[id].Balance), 2)
    };

    private static IResult TokenError(string error, string description) => Results.Json(new
    {
        error,
        error_description = description,
        IsSuccess = false,
        Errors = new[] { description },
        Message = description,
        ResponseStatusCode = 400
    }, Reply.Write, statusCode: 400);
}
