/*
 * Wraps the subscription endpoints of the API. Each method builds a URL from the static strings
 * below and forwards to an inherited GET, POST or PUT helper, returning its typed response. Cancel
 * and purchase check their command and throw before any request is sent, while expire and the two
 * store status checks pass their input on unchecked. The methods share no state beyond the static
 * URL strings, so they can be called in any order.
 */
using System;
using System.Threading.Tasks;   
using BrareRix.CommandResults;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;

namespace BrareRix.Repositories
{
    public class SubscriptionRepository : BaseRepository, ISubscriptionRepository
    {
        /// <summary>
        /// Every endpoint below is concatenated from this base when the static fields are
        /// initialized, and those values are not rebuilt afterwards.
        /// </summary>
        private static string BASE_SUBSCRIPTION_API = AppConstants.ApiBaseUrl + "/api/subscription";
        private static string SUBSCRIPTION_PURCHASE = BASE_SUBSCRIPTION_API + "/purchase";
        private static string SUBSCRIPTION_EXPIRE = BASE_SUBSCRIPTION_API + "/expire";
        private static string SUBSCRIPTION_CANCEL = BASE_SUBSCRIPTION_API + "/cancel";
        private static string SUBSCRIPTION_GOOGLE_STATUS = BASE_SUBSCRIPTION_API + "/google/status";
        private static string SUBSCRIPTION_APPLE_STATUS = BASE_SUBSCRIPTION_API + "/apple/status";

        /// <summary>
        /// Gets the subscriptions.
        /// </summary>
        /// <returns>The subscriptions.</returns>
        /// <param name="filter">Filter.</param>
        public async Task<GetSubscriptionsResponse> GetSubscriptionsAsync(SubscriptionStateType filter)
        {
            // Here the enum goes through string concatenation, which calls ToString, so the path
            // carries the member's name rather than its number; a member X gives
            // .../api/subscription/X.
            return await DoGet<GetSubscriptionsResponse>(BASE_SUBSCRIPTION_API + "/" + filter, true);
        }

        /// <summary>
        /// Cancels a subscription.
        /// </summary>
        /// <returns>The subscription asynchronous.</returns>
        /// <param name="command">Command.</param>
        public async Task<ApiResponse> CancelSubscriptionAsync(CancelSubscriptionCommand command)
        {
            // A null command is checked first so that the SubscriptionId check below never reads
            // from null; either failure throws a plain Exception and no request is sent.
            if (command == null)
            {
                throw new Exception("Command is required");
            }

            // An empty string counts as missing, the same as null.
            if (string.IsNullOrEmpty(command.SubscriptionId))
            {
                throw new Exception("Subscription Id is required");
            }

            return await DoPut<ApiResponse>(SUBSCRIPTION_CANCEL, command, true);
        }

        /// <summary>
        /// Shuts down a service immediately regardless of days left.
        /// </summary>
        /// <returns>The subscripion asynchronous.</returns>
        public async Task<ApiResponse> ExpireSubscriptionAsync()
        {
            // No body is sent and no parameter names a subscription, so the URL alone selects the
            // action.
            return await DoPut<ApiResponse>(SUBSCRIPTION_EXPIRE, null, true);
        }

        /// <summary>
        /// Purchases the subscription asynchronous.
        /// </summary>
        /// <returns>The subscription asynchronous.</returns>
        /// <param name="command">Command.</param>
        public async Task<PurchaseSubscriptionResponse> PurchaseSubscriptionAsync(PurchaseSubscriptionCommand command)
        {
            if (command == null)
            {
                throw new Exception("Command is required");
            }

            // Same validation order as cancellation, applied here to ProductId, before the POST.
            if (string.IsNullOrEmpty(command.ProductId))
            {
                throw new Exception("Product Id is required");
            }

            return await DoPost<PurchaseSubscriptionResponse>(SUBSCRIPTION_PURCHASE, command, true, null);   
        }

        /// <summary>
        /// Checks the google status asynchronous.
        /// </summary>
        /// <returns>The google status asynchronous.</returns>
        /// <param name="command">Command.</param>
        public async Task<GetSubscriptionStatusResponse> CheckGoogleStatusAsync(CheckPurchaseStatusCommand command)
        {
            // The Google and Apple checks send the same command type by PUT and differ only in the
            // store segment of the URL; neither validates the command, so a null one is passed
            // straight to the helper.
            return await DoPut<GetSubscriptionStatusResponse>(SUBSCRIPTION_GOOGLE_STATUS, command, true);
        }

        /// <summary>
        /// Checks the apple status asynchronous.
        /// </summary>
        /// <returns>The apple status asynchronous.</returns>
        /// <param name="command">Command.</param>
        public async Task<GetSubscriptionStatusResponse> CheckAppleStatusAsync(CheckPurchaseStatusCommand command)
        {
            return await DoPut<GetSubscriptionStatusResponse>(SUBSCRIPTION_APPLE_STATUS, command, true);
        }
    }
}
