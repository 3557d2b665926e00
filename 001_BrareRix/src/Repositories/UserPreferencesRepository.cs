/*
 * Reads and updates a user's preferences on the API: the finance filter is fetched by GET and
 * saved by PUT on the same URL, and an account's state is toggled by PUT. Each method delegates to
 * an inherited HTTP helper and returns its typed response; only the toggle call validates its
 * command first.
 */
using System;
using System.Threading.Tasks;
using BrareRix.CommandResults;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;

namespace BrareRix.Repositories
{
    public class UserPreferencesRepository : BaseRepository, IUserPreferencesRepository
    {
        private static string BASE_PREFERENCES_API = AppConstants.ApiBaseUrl + "/api/preferences";
        /// <summary>
        /// One URL serves both reading (GET) and updating (PUT) the finance filter.
        /// </summary>
        private static string PREFERENCES_FINANCE_FILTER = BASE_PREFERENCES_API + "/finance/filter";
        private static string PREFERENCES_TOGGLE_ACCOUNT_STATUS = BASE_PREFERENCES_API + "/toggle/account";

        /// <summary>
        /// Gets the finance filter.
        /// </summary>
        /// <returns>The finance filter.</returns>
        public async Task<GetFinanceFilterResponse> GetFinanceFilter()
        {
            return await DoGet<GetFinanceFilterResponse>(PREFERENCES_FINANCE_FILTER ?? "", true);
        }

        /// <summary>
        /// Toggles Account State (hidden, active).
        /// </summary>
        /// <returns>The Toggle Account State.</returns>
        /// <param name="command">Command.</param>
        public async Task<GetToggleAccountResponse> ToggleAccountState(ToggleAccountStateCommand command)
        {
            // The command and its Account must both be present; the command is checked first so
            // the Account access never reads from null, and each failure throws before any request
            // goes out.
            if (command == null)
            {
                throw new Exception("Command is required");
            }

            if (command.Account == null)
            {
                throw new Exception("Account information is required");
            }

            return await DoPut<GetToggleAccountResponse>(PREFERENCES_TOGGLE_ACCOUNT_STATUS, command, true);
        }

        /// <summary>
        /// Updates the financial filter.
        /// </summary>
        /// <returns>The financial filter.</returns>
        /// <param name="command">Command.</param>
        public async Task<ApiResponse> UpdateFinancialFilter(UpdateFinancialFilterCommand command)
        {
            // Unlike ToggleAccountState, the command is not checked here and goes to the PUT
            // helper as given.
            return await DoPut<ApiResponse>(PREFERENCES_FINANCE_FILTER, command, true);
        }

    }
}
