using System.Collections.Generic;
using BrareRix.Infrastructure;
using BrareRix.Models;

namespace BrareRix.CommandResults
{
    public class GetSubscriptionsResponse : ApiResponse
    {
        public List<Subscription> Subscriptions { get; set; }
    }

    public class PurchaseSubscriptionResponse : ApiResponse
    {
        public Subscription Subscription { get; set; }
    }

    public class GetSubscriptionStatusResponse : ApiResponse
    {
    }

    /// <summary>
    /// The store's answer to a purchase; it is sent on as PurchaseSubscriptionCommand.PayLoad.
    /// </summary>
    public class MakePurchaseResponse : ApiResponse
    {
    }
}
