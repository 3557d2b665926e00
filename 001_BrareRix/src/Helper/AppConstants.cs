/*
 * Fixed values for the app: the API base and app version, read from AppConfiguration, the legal
 * page links built on that base, and shared message texts. Reading any of these static fields
 * first loads AppConfiguration.Instance.
 */
namespace BrareRix.Helper
{
    public static class AppConstants
    {
        /// <summary>
        /// TrimEnd drops any trailing slash so the joins below get exactly one slash: a base ending
        /// in '/' gives .../legal/terms, not ...//legal/terms.
        /// </summary>
        public static readonly string ApiBaseUrl = AppConfiguration.Instance.ApiBaseUrl.TrimEnd('/');
        public static readonly string AppVersion = AppConfiguration.Instance.AppVersion;

        public static readonly string TermsOfServiceUrl = ApiBaseUrl + "/legal/terms";
        public static readonly string PrivacyPolicyUrl = ApiBaseUrl + "/legal/privacy";
        public static readonly string SecurityComplianceUrl = ApiBaseUrl + "/legal/security";

        public const string AppCenterAndroidKey = "";
        public const string AppCenteriOSKey = "";

        public const string DefaultLocale = "en_US";
        public const string NoInternetMessage = "No internet connection. Please check your connection and try again.";
        public const string NoTransactions = "No transactions";

        // LinkedAccountsViewModel sends this flag by its property name, IsFromOverview.
        public const string ShowContinueKey = "IsFromOverview";
    }
}
