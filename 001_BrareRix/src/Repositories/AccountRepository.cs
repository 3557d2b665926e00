/*
 * Wraps the account endpoints of the API: each method builds a request body and hands it to the
 * inherited DoPost or DoDelete helpers, with a URL formed from the shared account base path, then
 * returns their parsed response. Both Login overloads pass isAuthorized false, while Logout and
 * DeleteAccount pass true.
 */
using BrareRix.CommandResults;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace BrareRix.Repositories
{
    public class AccountRepository : BaseRepository, IAccountRepository
    {
        /// <summary>
        /// Static fields initialise in textual order, so this base must stay above the endpoint
        /// fields that build on it; placed below them, it would still be null and each endpoint
        /// would hold only its suffix, such as "/login".
        /// </summary>
        private static string BASE_ACCOUNT_API = string.Concat(AppConstants.ApiBaseUrl, "/api/account");

        private static string ACCOUNT_LOGIN = string.Concat(BASE_ACCOUNT_API, "/login");

        private static string ACCOUNT_REGISTER = string.Concat(BASE_ACCOUNT_API, "/register");

        private static string ACCOUNT_PASSWORD_FORGOT = string.Concat(BASE_ACCOUNT_API, "/password/forgot");

        private static string ACCOUNT_LOGOUT = string.Concat(BASE_ACCOUNT_API, "/logout");

        private static string ACCOUNT_DELETE = string.Concat(BASE_ACCOUNT_API, "/delete");

        public async Task<LoginResponse> Login(string email, string password, LoginAction action, string runtime = null)
        {
            // Besides the credentials and requested action, the login body carries the runtime
            // platform and the stored device id in a nested Device object.
            var data = new
            {
                Email = email,
                Password = password,
                Device = new
                {
                    Platform = Device.RuntimePlatform,
                    DeviceId = AppSettings.DeviceId
                },
                Action = action
            };

            return await base.DoPost<LoginResponse>(ACCOUNT_LOGIN, data, false, runtime: runtime);
        }

        public async Task<LoginResponse> Login(LoginBindingModel command, string runtime = null)
        {
            return await DoPost<LoginResponse>(ACCOUNT_LOGIN, command, isAuthorized: false, runtime: runtime);
        }

        public async Task<ApiResponse> Register(RegisterBindingModel model)
        {
            return await base.DoPost<ApiResponse>(ACCOUNT_REGISTER, model);
        }

        public async Task<ApiResponse> Logout()
        {
            // An empty object is posted as the body, since logout sends no data of its own.
            return await base.DoPost<ApiResponse>(ACCOUNT_LOGOUT, new { }, isAuthorized: true);
        }

        public async Task<ApiResponse> ForgotPassword(string email)
        {
            return await base.DoPost<ApiResponse>(ACCOUNT_PASSWORD_FORGOT, new { Email = email });
        }

        public async Task<ApiResponse> DeleteAccount()
        {
            return await base.DoDelete<ApiResponse>(ACCOUNT_DELETE, isAuthorized: true);
        }
    }
}
