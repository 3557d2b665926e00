/*
 * Runs AccountRepository and ProfileRepository against the local API server. Each test first signs
 * in a fresh user through ApiServer.SignInNewUser, which stores that user's tokens in AppSettings,
 * and then checks one path: a bearer call followed by a token refresh, a login refused for a wrong
 * password, or a 401 that sends the user back to the PIN.
 */
using System.Threading.Tasks;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.ViewModels.Base;
using Xunit;

namespace BrareRix.Tests
{
    public class AccountRepositoryTests
    {
        /// <summary>
        /// Counts BackToPin calls, so a test can check that a refused bearer call asks the view
        /// model to show the PIN screen exactly once.
        /// </summary>
        private class PinScreen : IViewModelAction
        {
            public int Shown;

            public void BackToPin() => Shown++;
        }

        [Fact]
        public async Task SignedInUserReachesBearerCallsAndRefreshSwapsTheTokens()
        {
            var login = await ApiServer.SignInNewUser();

            var profile = (await new ProfileRepository().GetCurrentProfile()).Succeeded();
            Assert.Equal(login.Authentication.UserName, profile.Profile.Email);

            // The refresh must replace both stored tokens, not only the access token, and the
            // second profile call then shows that the new access token is accepted.
            Assert.True(await new AccountRepository().RefreshToken());
            Assert.NotEqual(login.Authentication.AccessToken, AppSettings.AccessToken);
            Assert.NotEqual(login.Authentication.RefreshToken, AppSettings.RefreshToken);
            (await new ProfileRepository().GetCurrentProfile()).Succeeded();
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithTheServersReason()
        {
            var login = await ApiServer.SignInNewUser();

            // The email is one the server knows, so the refusal and its message come from the
            // password check alone.
            var refused = await new AccountRepository().Login(login.Authentication.UserName, "wrong-password", LoginAction.NoAction);

            Assert.False(refused.IsSuccess);
            Assert.Equal(new[] { "The email or password is incorrect" }, refused.Errors);
            Assert.Null(refused.Authentication);
        }

        [Fact]
        public async Task BadTokenIsAnswered401AndSendsTheUserBackToThePin()
        {
            await ApiServer.SignInNewUser();
            // Overwrites the valid token that SignInNewUser stored, so the server answers the
            // profile call with 401.
            AppSettings.AccessToken = "not-a-token";
            var pin = new PinScreen();

            var profile = await new ProfileRepository { ViewModelAction = pin }.GetCurrentProfile();

            Assert.False(profile.IsSuccess);
            Assert.Equal(401, profile.ResponseStatusCode);
            // One 401 should give exactly one BackToPin, neither none nor a retry that shows the
            // PIN twice.
            Assert.Equal(1, pin.Shown);
        }
    }
}
