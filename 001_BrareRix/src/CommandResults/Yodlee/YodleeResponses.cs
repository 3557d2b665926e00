using System.Collections.Generic;
using BrareRix.Infrastructure;
using BrareRix.Models;

namespace BrareRix.CommandResults.Yodlee
{
    public class YodleeAccountResponse : ApiResponse
    {
        public List<YodleeAccount> Account { get; set; }
    }

    /// <summary>
    /// The account as sent back to the server when unlinking; same shape as YodleeAccount.
    /// </summary>
    public class YodleeAccountViewModel : YodleeAccount
    {
    }

    public class YodleeCategoryResponse : ApiResponse
    {
        public List<YodleeCategory> TransactionCategory { get; set; }
    }

    public class YodleeCategory
    {
        public int Id { get; set; }
        public string Category { get; set; }
    }

    /// <summary>
    /// Transaction holds one summary per group of accounts (callers only read the values).
    /// </summary>
    public class YodleeTransactionResponse : ApiResponse
    {
        public Dictionary<string, YodleeTransactionSummary> Transaction { get; set; }
    }

    public class YodleeTransactionSummary
    {
        public string Currency { get; set; }
        public double CummulativeBalance { get; set; }
        public double SavingPotential { get; set; }
        public Dictionary<TransactionType, List<YodleeTransactionGroup>> Transactions { get; set; }
    }

    /// <summary>
    /// The transactions of one category, with their sum.
    /// </summary>
    public class YodleeTransactionGroup
    {
        public string Category { get; set; }
        public double TotalValue { get; set; }
        public List<YodleeTransactionItem> Items { get; set; }
    }

    public class YodleeTransactionItem
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public double Value { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// "yyyy-MM-dd".
        /// </summary>
        public string Date { get; set; }
        public long CategoryId { get; set; }
        public string CategorySource { get; set; }
        public string Container { get; set; }
    }

    public class YodleeFastlinkResponse : ApiResponse
    {
        public string FastLinkPageAsHtml { get; set; }
    }

    public class YodleeCobrandResponse : ApiResponse
    {
    }

    public class YodleeUserResponse : ApiResponse
    {
    }
}
