/*
 * Holds one linked account row for the list, builds its two-line display text and passes an unlink
 * request back to the list view model that owns it. The row makes no service call itself;
 * UnlinkCommand only forwards to LinkedAccountsViewModel.UnlinkAccount.
 */
using System;
using BrareRix.Helper;
using MvvmCross.Core.ViewModels;
using System.Threading.Tasks;

namespace BrareRix.ViewModels
{
    public class LinkedAccountItemViewModel : MvxViewModel
    {
        /// <summary>
        /// Set by the list when it builds each row; if it is null or any other view model type,
        /// UnlinkCommand does nothing.
        /// </summary>
        public MvxViewModel ParentViewModel { get; set; }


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

        bool IsInit { get; set; } = true;
        bool IsRevertState { get; set; }

        public string Summary
        {
            get
            {
                // Uses AccountName when it is set, else Type with underscores turned to spaces, so
                // Type "credit_card", empty AccountName and AccountNumber "1234" give "credit card
                // 1234" and then a line with the currency symbol and Value. Type must not be null
                // when AccountName is empty, or Replace throws.
                return $"{(string.IsNullOrEmpty(AccountName) ? Type.Replace("_", " ") : AccountName)}  {AccountNumber}\n{Currency.GetCurrencySymbol()} {Value}";
            }
        }

        string mAccountName;
        public string AccountName
        {
            get { return mAccountName; }
            set { SetProperty(ref mAccountName, value); }
        }

        string mProviderName;
        public string ProviderName
        {
            get { return mProviderName; }
            set { SetProperty(ref mProviderName, value); }
        }

        bool mIsActive;
        public bool IsActive
        {
            get { return mIsActive; }
            set { SetProperty(ref mIsActive, value); }
        }

        public IMvxAsyncCommand UnlinkCommand
        {
            get
            {
                // A new command object is built on every read of this property.
                return new MvxAsyncCommand(Unlink);
            }
        }

        private async Task Unlink()
        {
            if(ParentViewModel is LinkedAccountsViewModel parent)
            {
                await parent.UnlinkAccount(this);
            }
        }
    }
}
