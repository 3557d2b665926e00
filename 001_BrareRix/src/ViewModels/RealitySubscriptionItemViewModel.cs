/*
 * Represents one subscription product in a list and shows a buy or cancel label, with colours
 * derived from the saved subscription state. The ActionLabel getter reads the stored subscriptions
 * and copies the matching entry's state into State. When that state is active, it switches to the
 * outlined "Cancel" style. PurchaseSubscriptionCommand then uses State to ask the parent list view
 * model to cancel or to buy. Because State is set as a side effect of reading ActionLabel, the
 * command acts on whatever that last read found.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using BrareRix.Models;
using Xamarin.Forms;
using BrareRix.Helper;

namespace BrareRix.ViewModels
{
    public class RealitySubscriptionItemViewModel : MvxViewModel
    {
        private string mProductId;
        private SubscriptionStateType mState;
        private string mName;
        private string mDescription;
        private string mLocalizedPrice;
        /// <summary>
        /// Default filled style for the buy button. An active subscription switches it to a white
        /// background with coloured text and border.
        /// </summary>
        private Color mBackgroundColor = Color.FromHex("#46A8FB");
        private Color mBorderColor = Color.Transparent;
        private Color mTextColor = Color.White;

        /// <summary>
        /// Must be an AvailableSubscriptionsViewModel, otherwise PurchaseSubscription does nothing.
        /// </summary>
        public MvxViewModel ParentViewModel { get; set; }

        public string ActionLabel
        {
            get
            {
                var subscriptions = AppSettings.GetSubscriptions(false);
                if (subscriptions != null)
                {
                    foreach(var subscription in subscriptions)
                    {
                        // Stored entries are matched by Name, not by ProductId.
                        if(subscription.Name.Equals(this.Name))
                        {
                            // Writing State inside a getter is what later drives
                            // PurchaseSubscription.
                            State = subscription.State;
                            switch(subscription.State)
                            {
                                // Expired and Cancelled break out of the switch and fall through
                                // to the buy label.
                                case SubscriptionStateType.Expired:
                                    break;
                                case SubscriptionStateType.Cancelled:
                                    break;
                                case SubscriptionStateType.Active:
                                    BackgroundColor = Color.White;
                                    TextColor = Color.FromHex("#46A8FB");
                                    BorderColor = Color.FromHex("#46A8FB");
                                    return "Cancel";
                            }
                        }
                    }
                }
                // Also reached when no stored entry matches or when nothing is stored. For
                // example, a LocalizedPrice of "$4.99" gives "Buy $4.99/month".
                return $"Buy {LocalizedPrice}/month";
            }
        }

        public Color BackgroundColor { get { return mBackgroundColor; } set { SetProperty(ref mBackgroundColor, value); } }
        public Color BorderColor { get { return mBorderColor; } set { SetProperty(ref mBorderColor, value); } }
        public Color TextColor { get { return mTextColor; } set { SetProperty(ref mTextColor, value); } }
        public string ProductId { get { return mProductId; } set { SetProperty(ref mProductId, value); } }
        public SubscriptionStateType State { get { return mState; } set { SetProperty(ref mState, value); } }
        public string Name { get { return mName; } set { SetProperty(ref mName, value); } }
        public string Description { get { return mDescription; } set { SetProperty(ref mDescription, value); } }
        public string LocalizedPrice { get { return mLocalizedPrice; } set { SetProperty(ref mLocalizedPrice, value); } }

        public IMvxAsyncCommand PurchaseSubscriptionCommand => new MvxAsyncCommand(PurchaseSubscription);
        private async Task PurchaseSubscription()
        {
            var subscriptionListVm = ParentViewModel as AvailableSubscriptionsViewModel;
            if (subscriptionListVm != null)
            {
                // Active cancels the subscription, and Expired and Cancelled do nothing. Any other
                // state, such as a State that ActionLabel never set, starts a purchase.
                switch (State)
                {
                    case SubscriptionStateType.Expired:
                        break;
                    case SubscriptionStateType.Cancelled:
                        break;
                    case SubscriptionStateType.Active:
                        await subscriptionListVm.CancelSubscriptionAsync(this);
                        break;
                    default:
                        await subscriptionListVm.PurchaseSubscriptionAsync(this);
                        break;
                }
            }
        }
    }
}
