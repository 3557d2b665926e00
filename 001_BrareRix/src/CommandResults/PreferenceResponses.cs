using BrareRix.Infrastructure;

namespace BrareRix.CommandResults
{
    public class GetFinanceFilterResponse : ApiResponse
    {
        public FinanceFilter Filter { get; set; }
    }

    public class GetToggleAccountResponse : ApiResponse
    {
        public FinanceFilter Filter { get; set; }
    }

    public class FinanceFilter
    {
        public string LastCreditDate { get; set; }
        /// <summary>
        /// An IncomeRecurrance name such as "Monthly": callers compare it with
        /// AppSettings.IncomeRecurrance and Enum.Parse it.
        /// </summary>
        public string Recurrance { get; set; }
    }
}
