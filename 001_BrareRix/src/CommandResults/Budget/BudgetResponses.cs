/*
 * Result shapes for budget calls: adding returns only the base ApiResponse status, and listing
 * returns BudgetVm items.
 */
using System.Collections.Generic;
using BrareRix.Infrastructure;
using BrareRix.ViewModels.Data;

namespace BrareRix.CommandResults.Budget
{
    public class AddBudgetResponse : ApiResponse
    {
    }

    public class BudgetsResponse : ApiResponse
    {
        public List<BudgetVm> Budgets { get; set; }
    }
}
