using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BrareRix.CommandResults;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Repositories;

namespace BrareRix.Tests
{
    /// <summary>
    /// The REST API stand-in (stubs/ApiServer) on a free loopback port, started once per test run
    /// with the bank data below and killed when the run ends. TestEnvironment points the app at
    /// BaseUrl before any setting is read; a test calls EnsureStarted (or SignInNewUser) first.
    /// </summary>
    public static class ApiServer
    {
        /// <summary>One provider with two AUD accounts; days count back from the server's UTC today.</summary>
        public const string BankData = """
            {"categories": [{"id": 1, "name": "Groceries"}, {"id": 2, "name": "Transport"}, {"id": 3, "name": "Salary"}],
             "providers": [{"id": "900", "name": "Test Bank", "accounts": [
                {"id": 7001, "name": "Test Everyday", "balance": 1000.5, "transactions": [
                    {"id": 1, "daysAgo": 2, "label": "PAY", "amount": 1500, "categoryId": 3},
                    {"id": 2, "daysAgo": 16, "label": "PAY", "amount": 1500, "categoryId": 3},
                    {"id": 3, "daysAgo": 5, "label": "SHOP", "amount": -120.5, "categoryId": 1},
                    {"id": 4, "daysAgo": 10, "label": "SHOP", "amount": -79.5, "categoryId": 1},
                    {"id": 5, "daysAgo": 12, "label": "BUS", "amount": -30, "categoryId": 2},
                    {"id": 6, "daysAgo": 40, "label": "SHOP", "amount": -55, "categoryId": 1}]},
                {"id": 7002, "name": "Test Saver", "balance": 5000, "transactions": [
                    {"id": 7, "daysAgo": 4, "label": "TRAIN", "amount": -50, "categoryId": 2}]}]}]}
            """;

        public static readonly string BaseUrl = "http://127.0.0.1:" + FreePort();

        private static readonly Lazy<Process> server = new Lazy<Process>(Start);

        /// <summary>
        /// Starts the server if needed and lets the app's calls through: BaseRepository checks
        /// IsConnected and reads Device.RuntimePlatform, which the Forms platform stand-in answers.
        /// </summary>
        public static void EnsureStarted()
        {
            _ = server.Value;
            AppSettings.IsConnected = true;
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(new Android.App.AndroidDevice().ApplicationContext, null);
            }
        }

        /// <summary>
        /// Registers and signs in a user with a unique email through AccountRepository, and keeps
        /// the tokens and user info as LoginViewModel does.
        /// </summary>
        public const string Password = "secret-123";

        public static async Task<LoginResponse> SignInNewUser(string password = Password)
        {
            EnsureStarted();
            var email = $"user-{Guid.NewGuid():N}@example.com";
            var repository = new AccountRepository();
            (await repository.Register(new RegisterBindingModel { Email = email, Password = password })).Succeeded();
            var login = (await repository.Login(email, password, LoginAction.NoAction)).Succeeded();
            AppSettings.AccessToken = login.Authentication.AccessToken;
            AppSettings.RefreshToken = login.Authentication.RefreshToken;
            AppSettings.SaveUserInfo(login.Authentication);
            return login;
        }

        /// <summary>
        /// Links the first provider as the user's browser would: loads the fastlink page through
        /// YodleeRepository and posts its form (hidden fields and the first choice of each radio).
        /// </summary>
        public static async Task LinkFirstProvider()
        {
            await PostFastlinkForm((await new YodleeRepository().GetYodleeFastlink(AppSettings.Locale)).Succeeded().FastLinkPageAsHtml);
        }

        /// <summary>Posts the fastlink page's form as a browser would: hidden fields and the first choice of each radio.</summary>
        public static async Task PostFastlinkForm(string html)
        {
            var action = WebUtility.HtmlDecode(Regex.Match(html, "<form[^>]*action=\"([^\"]+)\"").Groups[1].Value);
            var fields = Regex.Matches(html, "<input[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"")
                .GroupBy(m => m.Groups[1].Value)
                .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));
            using var http = new HttpClient();
            (await http.PostAsync(action, new FormUrlEncodedContent(fields))).EnsureSuccessStatusCode();
        }

        /// <summary>Asserts that the call succeeded, showing the server's errors if not.</summary>
        public static T Succeeded<T>(this T response) where T : ApiResponse
        {
            Xunit.Assert.True(response.IsSuccess, string.Join("; ", response.Errors));
            return response;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process Start()
        {
            var bank = Path.Combine(Path.GetTempPath(), $"brarerix-bank-{Guid.NewGuid():N}.json");
            File.WriteAllText(bank, BankData);
            var dll = typeof(ApiServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ApiServerDll").Value;
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { dll, "--urls", BaseUrl, "--bank", bank },
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var log = new StringBuilder();
            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (_, e) => { lock (log) { log.AppendLine(e.Data); } };
            process.ErrorDataReceived += (_, e) => { lock (log) { log.AppendLine(e.Data); } };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                process.Kill();
                File.Delete(bank);
            };
            for (var deadline = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < deadline && !process.HasExited; Thread.Sleep(100))
            {
                try
                {
                    using (new TcpClient("127.0.0.1", new Uri(BaseUrl).Port))
                    {
                        return process;
                    }
                }
                catch (SocketException)
                {
                }
            }
            process.Kill();
            lock (log)
            {
                throw new InvalidOperationException($"ApiServer did not answer on {BaseUrl}:\n{log}");
            }
        }
    }
}
