/*
 * Request bodies for subscription calls. A purchase names the product, its start and its store
 * source, and forwards the store's answer in PayLoad. Cancelling needs only the subscription id,
 * and the status check sends no fields.
 */
using System;
using BrareRix.Models;

namespace BrareRix.Commands
{
    public class PurchaseSubscriptionCommand
    {
        public string Name { get; set; }
        public string ProductId { get; set; }
        public DateTime StartedOn { get; set; }
        public SubscriptionSourceType Source { get; set; }
        /// <summary>
        /// The store's MakePurchaseResponse as JSON.
        /// </summary>
        public string PayLoad { get; set; }
        public bool AllowRePurchase { get; set; }
    }

    public class CancelSubscriptionCommand
    {
        public string SubscriptionId { get; set; }
    }

    public class CheckPurchaseStatusCommand
    {
    }
}
