/*
 * Shows the transactions grouped under one ExpenseItemViewModel, with a count, a total and a
 * search by label. Prepare stores the group and its value colour, and Initialize builds the
 * displayed collections from it synchronously. ChangeTransactionCategory opens
 * ChangeTransactionCategoryViewModel for one transaction. After a save, it either drops that
 * transaction from this group or, when it was the only one, relabels the group's category. It then
 * broadcasts "Refresh".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.Helper;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data.Items;
using MvvmCross.Core.Navigation;
using BrareRix.Services;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
    public class TransactionDetailViewModel : BaseWithObjectViewModel<ExpenseItemViewModel>
    {
        private readonly IPlatformService PlatformService;
        private ExpenseItemViewModel ExpenseItemViewModel;
        /// <summary>
        /// This is the group's own TransactionItems list, not a copy, so a transaction removed in
        /// ChangeTransactionCategory also disappears from searches.
        /// </summary>
        private List<TransactionItemViewModel> transactionItems;
        /// <summary>
        /// Transaction labels offered as search suggestions. They are built once in LoadData and
        /// are not updated when a transaction is removed.
        /// </summary>
        private ObservableCollection<string> mSuggestionTransactions = new ObservableCollection<string>();
        public ObservableCollection<string> SuggestionTransactions
        {
            get => mSuggestionTransactions;
            set => SetProperty(ref mSuggestionTransactions, value);
        }
        private ObservableCollection<TransactionItemViewModel> mTransactions = new ObservableCollection<TransactionItemViewModel>();
        public ObservableCollection<TransactionItemViewModel> Transactions
        {
            get => mTransactions;
            set => SetProperty(ref mTransactions, value);
        }
        private string mTotalAmountText;
        public string TotalAmountText
        {
            get => mTotalAmountText;
            set => SetProperty(ref mTotalAmountText, value);
        }
        private string mCategory;
        public string Category
        {
            get => mCategory;
            set => SetProperty(ref mCategory, value);
        }
        private string mTransactionCountText;
        public string TransactionCountText
        {
            get => mTransactionCountText;
            set => SetProperty(ref mTransactionCountText, value);
        }
        private string mValueColor = "#F6416C";
        public string ValueColor
        {
            get => mValueColor;
            set => SetProperty(ref mValueColor, value);
        }
        public TransactionDetailViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IPlatformService platformService) : base(navigationService, dialogService)
        {
            PlatformService = platformService;
        }

        public override void Prepare(ExpenseItemViewModel expenseItem)
        {
            base.Prepare();
            ExpenseItemViewModel = expenseItem;
            // Positive groups get the first colour and all others the second; the same choice
            // reaches each transaction through ChangeTransactionCategory.
            ValueColor = expenseItem.IsPositive ? "#00B8A9" : "#F6416C";
        }

        public override async Task Initialize()
        {
            // LoadData is synchronous, so all collections and texts are set before base.Initialize
            // runs.
            LoadData();

            await base.Initialize();
        }

        public async Task ChangeTransactionCategory(TransactionItemViewModel transactionItem) 
        {
            // Copies the group's sign onto the transaction so the category page colours its amount
            // the same way.
            transactionItem.IsPositive = ExpenseItemViewModel.IsPositive;

            var changeResult = await NavigationService.Navigate<ChangeTransactionCategoryViewModel, TransactionItemViewModel, ChangeTransactionResult>(transactionItem);
            // A null result or a Cancel action changes nothing here.
            if (changeResult?.Action == ChangeTransactionAction.Save) 
            {
                var items = ExpenseItemViewModel.TransactionItems;
                // With three transactions, one is removed and the count reads "Transactions (2)".
                // With two, the count reads "Transaction (1)". The total is the sum of the
                // remaining values, shown with the first remaining transaction's currency symbol.
                if (items.Count > 1)
                {
                    items.Remove(transactionItem);
                    items.ForEach(t => t.ParentViewModel = this);
                    Transactions = new ObservableCollection<TransactionItemViewModel>(items);
                    TransactionCountText = Transactions.Count > 1 ? $"Transactions ({Transactions.Count})" : $"Transaction ({Transactions.Count})";
                    TotalAmountText = PlatformService.GetCurrencySymbol(Transactions.First().Currency) + Transactions.Sum(tr => tr.Value).ToShortString();
                }
                else
                {
                    // The only transaction stays in the list; only the heading changes to the
                    // newly chosen category.
                    Category = changeResult.Category;
                }

                // Every screen subscribed to "Refresh" reloads its totals after the category change;
                // one message reaches them all, whatever the sender.
                MessagingCenter.Instance.Send(nameof(TransactionDetailViewModel), "Refresh");
            }
        }

        void LoadData() 
        {
            Category = ExpenseItemViewModel.Category;
            transactionItems = ExpenseItemViewModel.TransactionItems;
            // Each item's ParentViewModel points back here so the item can call into this screen,
            // for example ChangeTransactionCategory.
            transactionItems.ForEach(t => t.ParentViewModel = this);
            Transactions = new ObservableCollection<TransactionItemViewModel>(transactionItems);
            SuggestionTransactions = new ObservableCollection<string>(transactionItems.Select(tr => tr.Label));
            TransactionCountText = Transactions.Count > 1 ? $"Transactions ({Transactions.Count})" : $"Transaction ({Transactions.Count})";
            // Needs at least one transaction because First() supplies the currency symbol. Values
            // 12.5 and 7.5 give a total of 20, formatted by ToShortString.
            TotalAmountText = PlatformService.GetCurrencySymbol(Transactions.First().Currency) + Transactions.Sum(tr => tr.Value).ToShortString();
        }

        public void SearchText(string text)
        {
            // An empty or null query restores the full list.
            if (string.IsNullOrEmpty(text))
            {
                Transactions = new ObservableCollection<TransactionItemViewModel>(transactionItems);
            }
            else
            {
                // Matching is a case-insensitive substring test on the label: "cof" matches
                // "Coffee Shop".
                Transactions = new ObservableCollection<TransactionItemViewModel>(
                    transactionItems.Where(tr => tr.Label.ToLower().Contains(text.ToLower())));
            }
        }
    }
}
