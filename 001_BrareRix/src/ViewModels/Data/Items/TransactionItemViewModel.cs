/*
 * Bindable transaction row carrying label, amount, date, category and source data. Its display
 * amount is formatted with the platform's currency symbol, its header colour follows IsPositive,
 * and a category-change tap is handed to a TransactionDetailViewModel parent.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using BrareRix.Helper;
using BrareRix.Services;
using Xamarin.Forms;

namespace BrareRix.ViewModels.Data.Items
{
    public class TransactionItemViewModel : MvxViewModel
    {
        public string Label { get; set; }
        public double Value { get; set; }
        public string Date { get; set; }
        public string Currency { get; set; }
        public long CategoryId { get; set; }
        public long TransactionId { get; set; }
        public string Container { get; set; }
        public string CategorySource { get; set; }
        public MvxViewModel ParentViewModel { get; set; }
        public string UserId => "temp-id";

        public string ValueText
        {
            // Computed on every read, resolving IPlatformService from the MvvmCross container to
            // map Currency to a symbol. It raises no change notification of its own.
            get
            {
                return Mvx.Resolve<IPlatformService>().GetCurrencySymbol(Currency) + Value.ToShortString();
            }
        }
        public bool mIsPositive;
        public bool IsPositive
        {
            get => mIsPositive;
            // Sets HeaderColor on every assignment: true gives #00B8A9 and false gives #F6416C.
            set
            {
                SetProperty(ref mIsPositive, value);
                HeaderColor = value ? "#00B8A9" : "#F6416C";
            }
        }

        /// <summary>
        /// The initial value equals the true colour even though IsPositive starts false, and it
        /// stays so until IsPositive is first set.
        /// </summary>
        private string mHeaderColor = "#00B8A9";

        public string HeaderColor
        {
            get => mHeaderColor;
            set => SetProperty(ref mHeaderColor, value);
        }

        public IMvxAsyncCommand ChangeTransactionCategoryCommand
        {
            get { return new MvxAsyncCommand(ChangeCategory); }
        }

        /// <summary>
        /// Only a TransactionDetailViewModel parent receives the request; otherwise nothing
        /// happens.
        /// </summary>
        private async Task ChangeCategory()
        {
            if (ParentViewModel is TransactionDetailViewModel viewModel)
            {
                await viewModel.ChangeTransactionCategory(this);
            }
        }
    }
}
