/*
 * Request bodies for bank-data calls: re-categorising one transaction, switching a linked account
 * on or off, and saving the finance filter. Switching comes in two shapes: one with YodleeAccount
 * and one with its subclass YodleeAccountViewModel.
 */
using BrareRix.CommandResults.Yodlee;
using BrareRix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrareRix.Commands
{
    public class UpdateTransactionCommand
    {
        public string UserId { get; set; }
        public long TransactionId { get; set; }
        public UpdateTransactionModel transaction { get; set; }
    }

    public class UpdateTransactionModel
    {
        /// <summary>
        /// These names go out in lower case exactly as written, since no naming attribute is set on
        /// them; they mirror YodleeTransactionItem's CategoryId, CategorySource and Container.
        /// </summary>
        public long categoryId { get; set; }
        public string categorySource { get; set; }
        public string container { get; set; }
    }

    public class YodleeUnlinkAccountCommandV2
    {
        public YodleeAccountViewModel Account { get; set; }
        public bool State { get; set; }
    }

    public class ToggleAccountStateCommand
    {
        public YodleeAccount Account { get; set; }
        public bool State { get; set; }
    }

    public class UpdateFinancialFilterCommand
    {
        public string LastCreditDate { get; set; }
        /// <summary>
        /// Sent by name ("Monthly"), the form FinanceFilter.Recurrance comes back in.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public IncomeRecurrance Recurrance { get; set; }
    }
}
