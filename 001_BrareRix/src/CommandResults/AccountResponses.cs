/*
 * Result shapes for account calls, each derived from ApiResponse, so each carries IsSuccess,
 * Errors, ResponseStatusCode and Message beside its own data. LoginResponse bundles what a login
 * returns: the outcome, the tokens, the stored subscription and the scheme's limits.
 * RefreshTokenResponse keeps the token endpoint's own field names so it binds as received.
 */
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.ViewModels;

namespace BrareRix.CommandResults
{
    public class LoginResponse : ApiResponse
    {
        /// <summary>
        /// The outcome of the login, as a LoginAction value.
        /// </summary>
        public LoginAction ActionResult { get; set; }
        public AuthenticationData Authentication { get; set; }
        public Subscription Subscription { get; set; }
        public SubscriptionSchemeViewModel SubscriptionScheme { get; set; }
    }

    /// <summary>
    /// Also the stored user info (AppSettings.SaveUserInfo/GetUserInfo).
    /// </summary>
    public class AuthenticationData
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class SubscriptionSchemeViewModel
    {
        public string Name { get; set; }
        public int Accounts { get; set; }
        public int Budgets { get; set; }
        public bool ShowAds { get; set; }
        public bool ShowSponsorAds { get; set; }
    }

    /// <summary>
    /// The /token endpoint answers with OAuth's snake_case names.
    /// </summary>
    public class RefreshTokenResponse : ApiResponse
    {
        /// <summary>
        /// Renaming these to AccessToken or RefreshToken would stop them matching the snake_case
        /// keys and leave them null.
        /// </summary>
        public string access_token { get; set; }
        public string refresh_token { get; set; }
    }

    public class UserResponse : ApiResponse
    {
        public UserInfo Profile { get; set; }
    }

    public class GetCurrentAppVersionResponse : ApiResponse
    {
        /// <summary>
        /// "x.y.z", as AppConstants.AppVersion.
        /// </summary>
        public string Version { get; set; }
    }
}
