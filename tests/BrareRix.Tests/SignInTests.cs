/*
 * Drives the sign-in flows end to end: each test moves onto the device's main thread, sets the
 * AppSettings flags it relies on, and starts the app through TestApp against the run's API server.
 * It then works the page view models the way a user would. Results are read from the page on
 * screen, the alerts recorded in FormsAlerts and the settings written back. Tests run one at a
 * time and share one settings folder, so each test sets the flags that pick the start page itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.Helper;
using BrareRix.Pages;
using Android.App;
using BrareRix.ViewModels;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BrareRix.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Onboarding done with an empty access token is the state expected to start at LoginPage.
        /// </summary>
        private static LoginPage StartAtLogin()
        {
            AppSettings.OnboardingDone = true;
            AppSettings.AccessToken = string.Empty;
            TestApp.Start();
            // Cleared after Start, so LastAlert and FormsAlerts.Shown hold only what the test
            // itself triggers.
            FormsAlerts.Clear();
            return Assert.IsType<LoginPage>(TestApp.CurrentPage);
        }

        [Fact]
        public async Task LoginStoresTokensAndAsksForANewPin()
        {
            // Everything after this await runs on the main looper, where the app runs its commands
            // and page changes.
            await TestApp.ToMainThread();
            var email = (await ApiServer.SignInNewUser()).Authentication.UserName;
            AppSettings.UserInfo = string.Empty;
            var login = StartAtLogin();

            login.ViewModel.Email = email;
            // Password is still unset on this fresh view model, so the command stops at the
            // password prompt and the page stays.
            await login.ViewModel.SigninCommand.ExecuteAsync();
            Assert.Equal("Please Enter Password.", TestApp.LastAlert);
            Assert.IsType<LoginPage>(TestApp.CurrentPage);

            login.ViewModel.Email = email;
            login.ViewModel.Password = "wrong-one";
            await login.ViewModel.SigninCommand.ExecuteAsync();
            // The server's message is compared after trimming surrounding whitespace.
            Assert.Equal("The email or password is incorrect", TestApp.LastAlert.Trim());

            login.ViewModel.Email = email;
            login.ViewModel.Password = ApiServer.Password;
            await login.ViewModel.SigninCommand.ExecuteAsync();
            // Navigation follows the API reply, so WaitUntil keeps running queued main-thread work
            // until SetPinPage shows, or fails after ten seconds.
            TestApp.WaitUntil(() => TestApp.CurrentPage is SetPinPage);
            Assert.False(string.IsNullOrEmpty(AppSettings.AccessToken));
            Assert.Equal(email, AppSettings.YodleeAccount);
        }

        [Fact]
        public async Task RegisterCreatesTheUserAndSignsIn()
        {
            await TestApp.ToMainThread();
            var login = StartAtLogin();
            // The "N" format gives 32 hex digits with no hyphens, so each run registers an address
            // no earlier user has.
            var email = $"new-{Guid.NewGuid():N}@example.com";
            login.ViewModel.Email = email;
            login.ViewModel.Password = ApiServer.Password;
            // Not awaited; the registration and navigation finish inside the WaitUntil below.
            login.ViewModel.RegisterCommand.Execute();

            TestApp.WaitUntil(() => TestApp.CurrentPage is SetPinPage);
            Assert.Equal(email, AppSettings.GetUserInfo().UserName);
        }

        [Fact]
        public async Task ForgotPasswordTellsTheUserAndReturnsToLogin()
        {
            await TestApp.ToMainThread();
            var email = (await ApiServer.SignInNewUser()).Authentication.UserName;
            // The forgot-password page is expected on screen at once, before any API call.
            StartAtLogin().ViewModel.ForgetPasswordCommand.Execute();
            var forgot = Assert.IsType<ForgetPasswordPage>(TestApp.CurrentPage);

            forgot.ViewModel.Email = "nobody@example.com";
            forgot.ViewModel.SubmitCommand.Execute();
            // An unknown address must give exactly one alert and keep the user on this page.
            TestApp.WaitUntil(() => FormsAlerts.Shown.Count == 1);
            Assert.IsType<ForgetPasswordPage>(TestApp.CurrentPage);

            forgot.ViewModel.Email = email;
            forgot.ViewModel.SubmitCommand.Execute();
            // A known address sends the user back to login with the mailbox message as the last
            // alert.
            TestApp.WaitUntil(() => TestApp.CurrentPage is LoginPage);
            Assert.StartsWith("Check your mailbox", TestApp.LastAlert);
        }

        [Fact]
        public async Task SetPinNeedsTwoMatchingEntriesThenOpensTheDashboard()
        {
            await TestApp.ToMainThread();
            var login = await ApiServer.SignInNewUser();
            AppSettings.YodleeAccount = login.Authentication.UserName;
            // A saved account with onboarding done but no PIN yet is expected to start at
            // SetPinPage.
            AppSettings.OnboardingDone = true;
            TestApp.Start();
            FormsAlerts.Clear();
            var setPin = Assert.IsType<SetPinPage>(TestApp.CurrentPage);

            setPin.ViewModel.Pin = "1234";
            setPin.ViewModel.ConfirmPin = "4321";
            await setPin.ViewModel.SaveCommand.ExecuteAsync();
            Assert.Equal("Pin do not match", TestApp.LastAlert);
            // A mismatch must not store any PIN for the account.
            Assert.False(AppSettings.PinExists(login.Authentication.UserName));

            setPin.ViewModel.ConfirmPin = null;
            setPin.ViewModel.ConfirmPin = "1234";
            await setPin.ViewModel.SaveCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is SummaryPage);
            // The confirmed PIN is now the one LoginPin accepts.
            Assert.True(AppSettings.LoginPin(login.Authentication.UserName, "1234"));
        }

        [Fact]
        public async Task RightPinRefreshesTheTokenAndShowsTheDashboard()
        {
            await TestApp.ToMainThread();
            await ApiServer.SignInNewUser();
            // Read before StartAtDashboard, which signs in, saves PIN 1234 and enters it; the
            // assertion needs only that RefreshToken has changed once the summary shows.
            var oldToken = AppSettings.RefreshToken;
            await TestApp.StartAtDashboard();

            Assert.NotEqual(oldToken, AppSettings.RefreshToken);
            Assert.IsType<MenuPage>(TestApp.Dashboard.Master);
            Assert.Equal(nameof(SummaryViewModel), TestApp.Dashboard.CurrentDetailViewModel());
        }

        [Fact]
        public async Task WrongPinsCountDownThenSendTheUserBackToLogin()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            // A second launch opens the PIN page again, the page EnterPin expects; alerts from the
            // first run are cleared.
            TestApp.Start();
            FormsAlerts.Clear();
            // Each "0000" misses the saved 1234, and the expected messages count down 3, 2, 1
            // before the exceeded message.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                TestApp.EnterPin("0000");
            }

            TestApp.WaitUntil(() => TestApp.CurrentPage is LoginPage);
            // Assert.Collection needs exactly these four messages in this order.
            Assert.Collection(FormsAlerts.Shown.Select(a => a.Message),
                m => Assert.Contains("3 attempts left", m),
                m => Assert.Contains("2 attempts left", m),
                m => Assert.Contains("1 attempt left", m),
                m => Assert.StartsWith("You've exceeded", m));
        }

        [Fact]
        public async Task ResumingAsksForThePinOnce()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            for (var resume = 0; resume < 2; resume++)
            {
                // Each background and foreground cycle must bring up the PIN page again.
                AndroidDevice.Current.MoveTaskToBack();
                AndroidDevice.Current.BringToFront();
                TestApp.WaitUntil(() => TestApp.CurrentPage is LoginWithPinPage);
            }
            // After two resumes the navigation stack may still hold only one PIN page.
            Assert.Single(((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack.OfType<LoginWithPinPage>());
        }

        [Fact]
        public async Task AnUnauthorisedCallGoesBackToThePin()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            // A token the server does not accept makes the next API call unauthorised.
            AppSettings.AccessToken = "expired";
            var summary = (SummaryPage)TestApp.CurrentPage;
            await summary.ViewModel.GoToFinancialManagementCommand.ExecuteAsync();
            TestApp.WaitUntil(() => TestApp.CurrentPage is LoginWithPinPage);
        }

        [Fact]
        public async Task LogoutClearsTheTokensAndShowsLogin()
        {
            await TestApp.ToMainThread();
            await TestApp.StartAtDashboard();
            ((MenuPage)TestApp.Dashboard.Master).ViewModel.LogoutCommand.Execute();

            TestApp.WaitUntil(() => TestApp.CurrentPage is LoginPage);
            // Logout must empty both stored tokens, not only the access token.
            Assert.Equal(string.Empty, AppSettings.AccessToken);
            Assert.Equal(string.Empty, AppSettings.RefreshToken);
        }
    }
}
