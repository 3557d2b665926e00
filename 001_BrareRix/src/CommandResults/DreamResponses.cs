/*
 * Result shapes for dream calls: adding returns only the base ApiResponse status, listing returns
 * DreamVm items, and a suggested saving comes with the IncomeRecurrance period it applies to.
 */
using System.Collections.Generic;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.ViewModels;

namespace BrareRix.CommandResults
{
    public class AddDreamResponse : ApiResponse
    {
    }

    public class DreamsResponse : ApiResponse
    {
        public List<DreamVm> Dreams { get; set; }
    }

    public class GetSuggestedSavingsResponse : ApiResponse
    {
        public decimal SuggestedSavingValue { get; set; }
        public IncomeRecurrance Frequency { get; set; }
    }
}
