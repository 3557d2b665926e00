// Stand-in for the BrareRix REST API server, which can't be had. This file holds its in-memory
// state: users with their password hashes, sessions (access and refresh tokens), linked bank
// accounts, finance filter, dreams, budgets and subscriptions. Requests take Store.Gate one at
// a time.

using System.Security.Cryptography;
using System.Text;

namespace BrareRix.ApiServer;

// The client's enums (BrareRix.cs); they travel as numbers unless noted otherwise.
public enum LoginAction { NoAction, Logout, Login, UpdatePlatformAndLogin }
public enum SubscriptionState { All, InActive, Active, Expired, Cancelled }
public enum SubscriptionSource { GooglePlayStore, AppleAppStore }
public enum Recurrence { Weekly, Fortnightly, Monthly, Quarterly }
public enum DreamFilter { All, Completed, Current }
public enum DreamOrder { Ascending, Descending }

public class User
{
    public string Id;
    public string Email;
    public byte[] Salt;
    public byte[] PasswordHash;
    public string Phone = "";
    public string Platform;
    public string DeviceId;
    public bool AggregatorRegistered;
    public string AggregatorSession;
    public string FastlinkToken;
    public DateTime FastlinkExpires;
    public DateTime? LastCreditDate;
    public Recurrence Recurrence = Recurrence.Monthly;
    public Dictionary<long, LinkedAccount> Accounts = new();
    public Dictionary<string, long> ProviderAccountIds = new();
    public Dictionary<long, long> CategoryOverrides = new();
    public List<Dream> Dreams = new();
    public List<Budget> Budgets = new();
    public List<Subscription> Subscriptions = new();
}

public class LinkedAccount
{
    public long AccountId;
    public long ProviderAccountId;
    public bool IsActive = true;
}

public class Session
{
    public string AccessToken;
    public string RefreshToken;
    public string UserId;
    public string ClientId;
    public DateTime AccessExpires;
}

public class Dream : ICloneable
{
    public int Id;
    public string Title;
    public decimal Cost;
    public DateTime TargetDate;
    public string Category;
    public string Description;
    public DateTime DateCreated;
    public DateTime DateModified;
    public int Priority;
    public DateTime? CompletedOn;
    public bool IsComplete;
    public double NotifiedPercentage;

    public object Clone() => MemberwiseClone();
}

public class Budget
{
    public long Id;
    public string Name;
    public decimal Amount;
    public DateTime StartDate;
    public Recurrence Duration;
    public List<long> Accounts = new();
    public List<long> Categories = new();
    public double NotifiedPercentage;
}

public class Subscription
{
    public string SubscriptionId;
    public string Name;
    public string ProductId;
    public SubscriptionSource Source;
    public SubscriptionState State;
    public DateTime StartedOn;
    public DateTime ExpiresOn;
    public string PayLoad;
}

/// <summary>Settings taken from the command line (see Program.cs), with their defaults.</summary>
public class ServerOptions
{
    public int FreeAccounts = 2;
    public int FreeBudgets = 2;
    public int PremiumAccounts = 10;
    public int PremiumBudgets = 10;
    public int TokenMinutes = 60;
    public string AppVersion = "1.0.0";
    public Dictionary<int, string> PlatformVersions = new();
}

public class Store
{
    public readonly SemaphoreSlim Gate = new(1, 1);
    public readonly ServerOptions Options;
    public readonly BankData Bank;
    public readonly string CobrandSession = NewToken();

    private readonly Dictionary<string, User> usersById = new();
    private readonly Dictionary<string, User> usersByEmail = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Session> byAccess = new();
    private readonly Dictionary<string, Session> byRefresh = new();
    private long nextId = 1000;

    public Store(ServerOptions options, BankData bank)
    {
        Options = options;
        Bank = bank;
    }

    public static DateTime Today => DateTime.UtcNow.Date;

    public long NextId() => ++nextId;

    public static string NewToken() =>
        Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    // Users and passwords

    public User FindByEmail(string email) =>
        email != null && usersByEmail.TryGetValue(email.Trim(), out var user) ? user : null;

    public User FindById(string id) => id != null && usersById.TryGetValue(id, out var user) ? user : null;

    public User AddUser(string email, string password)
    {
        var user = new User { Id = Guid.NewGuid().ToString(), Email = email.Trim(), Salt = RandomNumberGenerator.GetBytes(16) };
        user.PasswordHash = Hash(password, user.Salt);
        usersById[user.Id] = user;
        usersByEmail[user.Email] = user;
        return user;
    }

    public void RemoveUser(User user)
    {
        usersById.Remove(user.Id);
        usersByEmail.Remove(user.Email);
        EndSessions(user);
    }

    public static bool CheckPassword(User user, string password) =>
        password != null && CryptographicOperations.FixedTimeEquals(Hash(password, user.Salt), user.PasswordHash);

    private static byte[] Hash(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 20000, HashAlgorithmName.SHA256, 32);

    // Sessions: an access token that expires and a refresh token that swaps for a new pair

    public Session StartSession(User user, string clientId)
    {
        var session = new Session
        {
            AccessToken = NewToken(),
            RefreshToken = NewToken(),
            UserId = user.Id,
            ClientId = clientId,
            AccessExpires = DateTime.UtcNow.AddMinutes(Options.TokenMinutes)
        };
        byAccess[session.AccessToken] = session;
        byRefresh[session.RefreshToken] = session;
        return session;
    }

    public void EndSession(Session session)
    {
        byAccess.Remove(session.AccessToken);
        byRefresh.Remove(session.RefreshToken);
    }

    public void EndSessions(User user)
    {
        foreach (var session in byAccess.Values.Where(s => s.UserId == user.Id).ToList())
        {
            EndSession(session);
        }
    }

    public User FindByFastlinkToken(string token) => string.IsNullOrEmpty(token) ? null
        : usersById.Values.FirstOrDefault(u => u.FastlinkToken == token && u.FastlinkExpires > DateTime.UtcNow);

    public Session FindByAccess(string token)
    {
        if (token == null || !byAccess.TryGetValue(token, out var session))
        {
            return null;
        }
        return session.AccessExpires > DateTime.UtcNow && usersById.ContainsKey(session.UserId) ? session : null;
    }

    public Session Refresh(string refreshToken, string clientId)
    {
        if (refreshToken == null || !byRefresh.TryGetValue(refreshToken, out var old) || FindById(old.UserId) == null)
        {
            return null;
        }
        EndSession(old);
        return StartSession(FindById(old.UserId), clientId ?? old.ClientId);
    }

    // Subscriptions and the scheme they give

    /// <summary>Active subscriptions whose time is up become Expired whenever they are read.</summary>
    public static void ExpireOverdue(User user)
    {
        foreach (var s in user.Subscriptions.Where(s => s.State == SubscriptionState.Active && s.ExpiresOn <= DateTime.UtcNow))
        {
            s.State = SubscriptionState.Expired;
        }
    }

    /// <summary>The latest subscription that is not InActive, or null.</summary>
    public static Subscription Current(User user)
    {
        ExpireOverdue(user);
        return user.Subscriptions.Where(s => s.State != SubscriptionState.InActive)
            .OrderByDescending(s => s.StartedOn).FirstOrDefault();
    }

    public static bool IsPremium(User user) => Current(user)?.State == SubscriptionState.Active;

    public int BudgetLimit(User user) => IsPremium(user) ? Options.PremiumBudgets : Options.FreeBudgets;

    public object Scheme(User user)
    {
        var premium = IsPremium(user);
        return new
        {
            Name = premium ? "Premium" : "Free",
            Accounts = premium ? Options.PremiumAccounts : Options.FreeAccounts,
            Budgets = premium ? Options.PremiumBudgets : Options.FreeBudgets,
            ShowAds = !premium,
            ShowSponsorAds = !premium
        };
    }

    public static object ToWire(Subscription s, User user) => new
    {
        s.Name,
        s.ProductId,
        s.SubscriptionId,
        UserId = user.Id,
        s.State,
        s.Source,
        s.StartedOn,
        s.ExpiresOn
    };
}
