using System;
using System.Threading.Tasks;
using BrareRix.CommandResults.Budget;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;

namespace BrareRix.Repositories
{
    /// <summary>
    /// Budgets use one base path for add, list and update. Delete appends the id, and the notified
    /// flag has its own suffix.
    /// </summary>
    public class BudgetRepository : BaseRepository, IBudgetRepository
    {
        private static string BASE_BUDGET_API = AppConstants.ApiBaseUrl + "/api/budget";
        private static string BUDGET_NOTIFIED = BASE_BUDGET_API + "/notified";

        /// <summary>
        /// Adds the budget asynchronous.
        /// </summary>
        /// <returns>The budget asynchronous.</returns>
        /// <param name="model">Model.</param>
        public async Task<AddBudgetResponse> AddBudget(dynamic model)
        {
            // The model is dynamic, so its shape is not checked at compile time. Only two
            // arguments are passed, leaving the base method's default for the rest.
            return await DoPost<AddBudgetResponse>(BASE_BUDGET_API, model);
        }

        /// <summary>
        /// Deletes the budget asynchronous.
        /// </summary>
        /// <returns>The budget asynchronous.</returns>
        /// <param name="budgetId">Budget identifier.</param>
        public async Task<ApiResponse> DeleteBudget(string budgetId)
        {
            // The budget id is concatenated unencoded as a path segment. A null or empty id yields
            // the collection URL with a trailing slash.
            return await DoDelete<ApiResponse>(BASE_BUDGET_API + "/" + budgetId, null, true);
        }

        /// <summary>
        /// Get the current user's budgets.
        /// </summary>
        /// <returns>The budgets asynchronous.</returns>
        public async Task<BudgetsResponse> GetBudgets()
        {
            return await DoGet<BudgetsResponse>(BASE_BUDGET_API, true);
        }

        /// <summary>
        /// Marks the budget notified.
        /// </summary>
        /// <returns>The budget notified.</returns>
        /// <param name="command">Command.</param>
        public async Task<ApiResponse> MarkBudgetNotified(MarkBudgetNotifiedCommand command)
        {
            // This only flags a budget as notified on the server. It changes no budget fields.
            return await DoPut<ApiResponse>(BUDGET_NOTIFIED, command, true);
        }

        /// <summary>
        /// Updates the budget asynchronous.
        /// </summary>
        /// <returns>The budget asynchronous.</returns>
        /// <param name="model">Model.</param>
        public async Task<ApiResponse> UpdateBudget(dynamic model)
        {
            // Update PUTs to the collection path rather than an id path, so the id must travel
            // inside the dynamic model.
            return await DoPut<ApiResponse>(BASE_BUDGET_API, model);
        }
    }
}
