// Stand-in for Plugin.InAppBilling (not served here), the store's billing. The store is not
// rebuilt: every product asked for is offered under its own id, and every purchase answers
// unpaid (null). Only a test's own call to AnswerPaid may make it answer paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new StoreStandIn();
    }

    public class StoreStandIn : IInAppBilling
    {
        private static bool mAnswersPaid;

        /// <summary>
        /// For tests only: makes later purchases answer paid.
        /// </summary>
        public static void AnswerPaid(bool paid)
        {
            mAnswersPaid = paid;
        }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            return Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, Name = id, Description = string.Empty, LocalizedPrice = string.Empty }));
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            Console.WriteLine("[Billing] Purchase " + productId + (mAnswersPaid ? ": paid" : ": unpaid"));
            if (!mAnswersPaid)
            {
                return Task.FromResult<InAppBillingPurchase>(null);
            }
            return Task.FromResult(new InAppBillingPurchase { Id = Guid.NewGuid().ToString(), ProductId = productId, PurchaseToken = payload, TransactionDateUtc = DateTime.UtcNow });
        }
    }
}
