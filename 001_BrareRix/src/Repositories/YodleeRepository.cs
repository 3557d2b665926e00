using System.Threading.Tasks;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Commands;

namespace BrareRix.Repositories
{
    /// <summary>
    /// Wraps the backend's Yodlee endpoints. Every call is authorised with the stored access token
    /// and returns a failed response object rather than throwing, except when offline.
    /// </summary>
    public class YodleeRepository: BaseRepository, IYodleeRepository
    {
        private static string BASE_YODLEE_API = AppConstants.ApiBaseUrl + "/api/yodlee";

        private static string YODLEE_YODLEE_COBRAND = BASE_YODLEE_API + "/cobrand/session";
        private static string YODLEE_YODLEE_USER = BASE_YODLEE_API + "/user/session";
        private static string YODLEE_YODLEE_ACCOUNT = BASE_YODLEE_API + "/user/accounts";
        private static string YODLEE_YODLEE_ACCOUNT_UNLINK = BASE_YODLEE_API + "/user/account/unlink";
        private static string YODLEE_YODLEE_TRANSACTION = BASE_YODLEE_API + "/transaction";
        private static string YODLEE_YODLEE_CATEGORY = BASE_YODLEE_API + "/transaction/categories";
        private static string YODLEE_YODLEE_REGISTER = BASE_YODLEE_API + "/user/register";
        private static string YODLEE_YODLEE_UNREGISTER = BASE_YODLEE_API + "/user/unregister";
        private static string YODLEE_YODLEE_FASTLINK = BASE_YODLEE_API + "/user/fastlink";

        public async Task<YodleeAccountResponse> GetAccounts()
        {
            var response = await DoGet<YodleeAccountResponse>(YODLEE_YODLEE_ACCOUNT);

            return response;
        }

        public async Task<YodleeCategoryResponse> GetCategories()
        {
            var response = await DoGet<YodleeCategoryResponse>(YODLEE_YODLEE_CATEGORY);

            return response;
        }

        public async Task<YodleeCobrandResponse> GetCobrand()
        {
            var response = await DoGet<YodleeCobrandResponse>(YODLEE_YODLEE_COBRAND);

            return response;
        }

        public async Task<YodleeTransactionResponse> GetTransactions()
        {
            var response = await DoGet<YodleeTransactionResponse>(YODLEE_YODLEE_TRANSACTION);

            return response;
        }

        /// <summary>
        /// The enum's integer value becomes a path segment. For example, a member whose value is 2
        /// produces ".../transaction/2".
        /// </summary>
        public async Task<YodleeTransactionResponse> GetTransactions(IncomeRecurrance recurrance)
        {
            var response = await DoGet<YodleeTransactionResponse>($"{YODLEE_YODLEE_TRANSACTION}/{(int)recurrance}");

            return response;
        }

        public async Task<ApiResponse> UpdateTransaction(UpdateTransactionCommand command)
        {
            var response = await DoPut<ApiResponse>(YODLEE_YODLEE_TRANSACTION, command);

            return response;
        }

        public async Task<YodleeUserResponse> GetUser()
        {
            var response = await DoGet<YodleeUserResponse>(YODLEE_YODLEE_USER);

            return response;
        }

        /// <summary>
        /// locale is inserted into the path unencoded, so it must not contain reserved URL
        /// characters such as '/'.
        /// </summary>
        public async Task<YodleeFastlinkResponse> GetYodleeFastlink(string locale)
        {
            var response = await DoGet<YodleeFastlinkResponse>($"{YODLEE_YODLEE_FASTLINK}/{locale}");

            return response;
        }

        /// <summary>
        /// A null body is posted as JSON, so the register request carries no payload.
        /// </summary>
        public async Task<ApiResponse> RegisterYodleeAccount()
        {
            var response = await DoPost<ApiResponse>(YODLEE_YODLEE_REGISTER, null);

            return response;
        }

        /// <summary>
        /// The command travels in the body of a DELETE request rather than in the URL.
        /// </summary>
        public async Task<ApiResponse> UnlinkAccount(YodleeUnlinkAccountCommandV2 command)
        {
            var response = await DoDelete<ApiResponse>(YODLEE_YODLEE_ACCOUNT_UNLINK, command);

            return response;
        }

        /// <summary>
        /// Unregistering uses PUT with an empty body, not DELETE.
        /// </summary>
        public async Task<ApiResponse> UnregisterYodleeAccount()
        {
            var response = await DoPut<ApiResponse>(YODLEE_YODLEE_UNREGISTER, null);

            return response;
        }
    }
}
