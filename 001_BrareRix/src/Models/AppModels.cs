/*
 * Plain data shared by requests and results: a linked bank account with its balance and on/off
 * state, a subscription with its state, store source and expiry, and a locale value. User and
 * Dream carry no fields.
 */
using System;

namespace BrareRix.Models
{
    public class YodleeAccount
    {
        public long Id { get; set; }
        public long ProviderAccountId { get; set; }
        public string ProviderId { get; set; }
        public string Type { get; set; }
        public string Container { get; set; }
        public string AccountNumber { get; set; }
        public string DisplayName { get; set; }
        public double Value { get; set; }
        public string Currency { get; set; }
        public bool IsAsset { get; set; }
        public string AccountName { get; set; }
        public string ProviderName { get; set; }
        /// <summary>
        /// The commands that switch an account also send the new state separately as State, beside
        /// the account itself.
        /// </summary>
        public bool IsActive { get; set; }
    }

    public class Subscription
    {
        public string Name { get; set; }
        public string ProductId { get; set; }
        public string SubscriptionId { get; set; }
        public string UserId { get; set; }
        public SubscriptionStateType State { get; set; }
        public SubscriptionSourceType Source { get; set; }
        public DateTime ExpiresOn { get; set; }
    }

    public class Locale
    {
        public string Value { get; set; }
    }

    public class User
    {
    }

    public class Dream
    {
    }
}
