/*
 * Exposes the server's Yodlee endpoints as one method per call. Each method forwards to an
 * authorized Do* helper of BaseRepository, so connectivity checks, the api-version parameter,
 * error wrapping and the 401 redirect apply to all of them alike. Reads use GET, transaction
 * updates and unregistration use PUT, registration uses POST, and unlinking uses a DELETE carrying
 * a command body.
 */
using System.Threading.Tasks;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Commands;

namespace BrareRix.Repositories
{
    public class YodleeRepository: BaseRepository, IYodleeRepository
    {
        /// <summary>
        /// Route constants are built once, at type initialization, from the base url; all sit under
        /// /api/yodlee.
        /// </summary>
        private static string BASE_YODLEE_API = AppConstants.ApiBaseUrl + "/api/yodlee";

        private static string YODLEE_COBRAND = BASE_YODLEE_API + "/cobrand/session";
        private static string YODLEE_USER = BASE_YODLEE_API + "/user/session";
        private static string YODLEE_ACCOUNT = BASE_YODLEE_API + "/user/accounts";
        private static string YODLEE_ACCOUNT_UNLINK = BASE_YODLEE_API + "/user/account/unlink";
        private static string YODLEE_TRANSACTION = BASE_YODLEE_API + "/transaction";
        private static string YODLEE_CATEGORY = BASE_YODLEE_API + "/transaction/categories";
        private static string YODLEE_REGISTER = BASE_YODLEE_API + "/user/register";
        private static string YODLEE_UNREGISTER = BASE_YODLEE_API + "/user/unregister";
        private static string YODLEE_FASTLINK = BASE_YODLEE_API + "/user/fastlink";

        public async Task<YodleeAccountResponse> GetAccounts()
        {
            return await DoGet<YodleeAccountResponse>(YODLEE_ACCOUNT);
        }

        public async Task<YodleeCategoryResponse> GetCategories()
        {
            return await DoGet<YodleeCategoryResponse>(YODLEE_CATEGORY);
        }

        public async Task<YodleeCobrandResponse> GetCobrand()
        {
            return await DoGet<YodleeCobrandResponse>(YODLEE_COBRAND);
        }

        public async Task<YodleeTransactionResponse> GetTransactions()
        {
            return await DoGet<YodleeTransactionResponse>(YODLEE_TRANSACTION);
        }

        /// <summary>
        /// The enum's numeric value becomes the last path segment; for example, a member with value
        /// 2 requests /api/yodlee/transaction/2.
        /// </summary>
        public async Task<YodleeTransactionResponse> GetTransactions(IncomeRecurrance recurrance)
        {
            return await DoGet<YodleeTransactionResponse>($"{YODLEE_TRANSACTION}/{(int)recurrance}");
        }

        public async Task<ApiResponse> UpdateTransaction(UpdateTransactionCommand command)
        {
            return await DoPut<ApiResponse>(YODLEE_TRANSACTION, command);
        }

        public async Task<YodleeUserResponse> GetUser()
        {
            return await DoGet<YodleeUserResponse>(YODLEE_USER);
        }

        /// <summary>
        /// locale is inserted into the path as given, without escaping.
        /// </summary>
        public async Task<YodleeFastlinkResponse> GetYodleeFastlink(string locale)
        {
            return await DoGet<YodleeFastlinkResponse>($"{YODLEE_FASTLINK}/{locale}");
        }

        /// <summary>
        /// Sends null as the JSON body, which DoPost hands to PostJsonAsync unchanged.
        /// </summary>
        public async Task<ApiResponse> RegisterYodleeAccount()
        {
            return await DoPost<ApiResponse>(YODLEE_REGISTER, null);
        }

        /// <summary>
        /// The command travels as a JSON body on the DELETE, which selects DoDelete's SendJsonAsync
        /// branch.
        /// </summary>
        public async Task<ApiResponse> UnlinkAccount(YodleeUnlinkAccountCommandV2 command)
        {
            return await DoDelete<ApiResponse>(YODLEE_ACCOUNT_UNLINK, command);
        }

        public async Task<ApiResponse> UnregisterYodleeAccount()
        {
            // Uses PUT with a null body rather than DELETE.
            return await DoPut<ApiResponse>(YODLEE_UNREGISTER, null);
        }
    }
}
