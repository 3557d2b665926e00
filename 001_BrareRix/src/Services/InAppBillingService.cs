/*
 * Wraps the in-app billing plugin for subscriptions. Each call connects to the store, makes one
 * request and disconnects in a finally block, so the connection is closed even when the request
 * throws. GetProductsAsync turns the store's product info for the monthly product into item view
 * models. MakePurchaseAsync buys a subscription and reports whether the store returned a purchase.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.CommandResults;
using BrareRix.ViewModels;
using Plugin.InAppBilling;

namespace BrareRix.Services
{
    /// <summary>
    /// The store's subscriptions through the billing plugin.
    /// </summary>
    public class InAppBillingService : IInAppBillingService
    {
        // The one product that AvailableSubscriptionsViewModel buys through the store.
        private const string MonthlyProductId = "reality_monthly";

        public async Task<List<RealitySubscriptionItemViewModel>> GetProductsAsync()
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                // A refused connection gives null rather than an empty list; the finally block
                // still disconnects.
                if (!await billing.ConnectAsync())
                {
                    return null;
                }
                var products = await billing.GetProductInfoAsync(ItemType.Subscription, MonthlyProductId);
                // Copies the id, name, description and the price as the store formats it into view
                // models for display.
                return products.Select(p => new RealitySubscriptionItemViewModel
                {
                    ProductId = p.ProductId,
                    Name = p.Name,
                    Description = p.Description,
                    LocalizedPrice = p.LocalizedPrice
                }).ToList();
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// False with no response when the store did not complete the purchase.
        /// </summary>
        public async Task<KeyValuePair<bool, MakePurchaseResponse>> MakePurchaseAsync(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync())
                {
                    // A refused connection gives the same (false, null) pair as a purchase that
                    // did not complete.
                    return new KeyValuePair<bool, MakePurchaseResponse>(false, null);
                }
                var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, payload);
                // When the store returns a purchase, the pair is (true, a response with IsSuccess
                // set); when it returns null, the pair is (false, null).
                return new KeyValuePair<bool, MakePurchaseResponse>(purchase != null, purchase == null ? null : new MakePurchaseResponse { IsSuccess = true });
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }
    }
}
