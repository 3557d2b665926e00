/*
 * Builds the financial summary page from the transaction groups the repository returns. LoadData
 * sums saving potential and available balance across all groups and stores them, with the currency
 * symbol, in the cache service. It then splits each group's income and expense entries into item
 * rows under header rows that carry the totals, and merges both lists into Financials. When the
 * response has no groups, the page switches to a no-data state with a tutorial message. Data
 * reloads at start, on a "Refresh" message, after the filter page returns true and when the
 * tutorial is hidden, and the frequency text is refreshed each time the view appears.
 */
using Microsoft.AppCenter.Crashes;
using MvvmCross.Core;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Models.Financial.Mockup;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data.Items;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
    public class FinancialViewModel : BaseViewModel
    {
        #region Init

        /// <summary>
        /// Initialize sets this only when the app's main page is a NavigationPage whose current
        /// page is a DashBoardPage; in any other case Initialize leaves it unchanged.
        /// </summary>
        public DashBoardViewModel DashBoardViewModel { get; set; }

        private readonly IYodleeRepository ServiceRepository;
        private readonly IPlatformService PlatformService;
        private readonly ICacheService CacheService;

        public FinancialViewModel(
             IMvxNavigationService navigationService,
             IDialogService dialogService,
            IYodleeRepository serviceRepository,
            IPlatformService platformService,
            ICacheService cacheService) : base(navigationService, dialogService)
        {
            ServiceRepository = serviceRepository;
            PlatformService = platformService;
            CacheService = cacheService;
            // The repository gets this instance through ViewModelAction before any load runs.
            ServiceRepository.ViewModelAction = this;
            // Every "Refresh" message sent by a string reloads data. The subscriber is this
            // instance, which MessagingCenter holds weakly, so it ends with the view model.
            MessagingCenter.Instance.Subscribe<string>(this, "Refresh", sender =>
            {
                LoadData();
            });
        }

        public override void Prepare()
        {
            base.Prepare();
        }
        public override async Task Initialize()
        {
            var navigationPage = Application.Current.MainPage as NavigationPage;
            if (navigationPage != null)
            {
                var dashBoardPage = navigationPage.CurrentPage as DashBoardPage;
                if (dashBoardPage != null)
                {
                    DashBoardViewModel = dashBoardPage.ViewModel;
                }
            }
            AppManager.Instance.TrackEvent("Navigate to Financial management");
            // LoadData is async void and is not awaited, so initialization finishes while the
            // transactions are still loading.
            LoadData();
            await base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Each time the view appears, the frequency and potential summary are read again from
            // settings, so changes made elsewhere show up without a reload.
            RefreshFinancialFilter();
        }

        /// <summary>
        /// Holds the symbol from the last load. It must be set before SavingAmount, because the
        /// amount setter reads it to build its text.
        /// </summary>
        public string Currency { get; set; } = string.Empty;

        private ObservableCollection<FinancialItemViewModel> mFinancials = new ObservableCollection<FinancialItemViewModel>();
        public ObservableCollection<FinancialItemViewModel> Financials
        {
            get { return mFinancials; }
            set { SetProperty(ref mFinancials, value); }
        }

        private ObservableCollection<FinancialItemViewModel> mIncomes = new ObservableCollection<FinancialItemViewModel>();
        public ObservableCollection<FinancialItemViewModel> Incomes
        {
            get { return mIncomes; }
            set { SetProperty(ref mIncomes, value); }
        }

        private ObservableCollection<FinancialItemViewModel> mExpenses = new ObservableCollection<FinancialItemViewModel>();
        public ObservableCollection<FinancialItemViewModel> Expenses
        {
            get { return mExpenses; }
            set { SetProperty(ref mExpenses, value); }
        }

        private ObservableCollection<FinancialItemViewModel> mVirtualAccounts = new ObservableCollection<FinancialItemViewModel>();
        public ObservableCollection<FinancialItemViewModel> VirtualAccounts
        {
            get { return mVirtualAccounts; }
            set { SetProperty(ref mVirtualAccounts, value); }
        }

        /// <summary>
        /// Starts as the stored recurrence name followed by " saving potential"; RefreshTimePeriod
        /// rebuilds it the same way.
        /// </summary>
        private string mTitleText = AppSettings.IncomeRecurrance + " saving potential";
        public string TitleText
        {
            get { return mTitleText; }
            set { SetProperty(ref mTitleText, value); }
        }

        private double mSavingAmount = 0d;
        public double SavingAmount
        {
            get { return mSavingAmount; }
            set
            {
                // Every set also rebuilds the text and picks one color for zero or positive
                // amounts and another for negative ones.
                SetProperty(ref mSavingAmount, value);
                SavingAmountText = string.Format("{0} {1}", Currency, value.ToShortString());
                SavingAmountColor = value >= 0 ? "#00B8A9" : "#F6416C";
            }
        }

        private string mSavingAmountText = "0";
        public string SavingAmountText
        {
            get { return mSavingAmountText; }
            set { SetProperty(ref mSavingAmountText, value); }
        }

        private string mSavingAmountColor = "#00B8A9";
        public string SavingAmountColor
        {
            get { return mSavingAmountColor; }
            set { SetProperty(ref mSavingAmountColor, value); }
        }

        /// <summary>
        /// Read from settings once, when the view model is built; HideTutorial writes false to both
        /// the setting and this property.
        /// </summary>
        private bool mIsFirstVisit = AppSettings.IsFirstVisitFinancialPage;
        public bool IsFirstVisit
        {
            get { return mIsFirstVisit; }
            set { SetProperty(ref mIsFirstVisit, value); }
        }

        private bool mIsNoData = false;
        public bool IsNoData
        {
            get { return mIsNoData; }
            set { SetProperty(ref mIsNoData, value); }
        }

        private string mTutorialMessage;
        public string TutorialMessage
        {
            get { return mTutorialMessage; }
            set { SetProperty(ref mTutorialMessage, value); }
        }

        private bool mIsShowAvailableSection;
        public bool IsShowAvailableSection
        {
            get { return mIsShowAvailableSection; }
            set { SetProperty(ref mIsShowAvailableSection, value); }
        }

        private string mFrequency;
        public string Frequency
        {
            get { return mFrequency; }
            set { SetProperty(ref mFrequency, value); }
        }

        private string mPotentialSummary;
        public string PotentialSummary
        {
            get { return mPotentialSummary; }
            set { SetProperty(ref mPotentialSummary, value); }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Called without await from several places, so two loads can overlap; each one shows and
        /// hides loading on its own.
        /// </summary>
        public async void LoadData()
        {
            try
            {
                ShowLoading();

                var response = await ServiceRepository.GetTransactions();

                // A failed response becomes an exception, so the general handler below logs it and
                // shows the generic message.
                if (!response.IsSuccess)
                {
                    throw new Exception(response.Errors.ReturnAsString());
                }
                if (response.Transaction != null)
                {
                    if (response.Transaction.Values != null)
                    {
                        // Both totals cover every group. For example, groups with saving potential
                        // 100 and -30 give 70, which then shows in the zero-or-positive color.
                        var totalAvailable = response.Transaction.Sum(t => t.Value.CummulativeBalance);
                        var savingPotential = response.Transaction.Sum(t => t.Value.SavingPotential);

                        // An empty collection has no first group, so its currency is null and
                        // reads as the dollar sign before the no-data branch below.
                        CacheService.Currency = Currency = PlatformService.GetCurrencySymbol(response.Transaction.FirstOrDefault().Value?.Currency);
                        // Currency is assigned on the line above, so the SavingAmount setter
                        // formats the amount with the new symbol.
                        CacheService.SavingAmount = SavingAmount = savingPotential;
                        CacheService.AvailableAmount = totalAvailable;
                        // An empty collection sets the no-data state and hides the available
                        // section. The lists from an earlier load and TutorialMessage are left as
                        // they were.
                        IsNoData = response.Transaction.Count() == 0;
                        IsShowAvailableSection = !IsNoData;
                        if (!IsNoData)
                        {
                            // Fresh collections are assigned on each load, so rows from an earlier
                            // load are dropped rather than added to.
                            Incomes = new ObservableCollection<FinancialItemViewModel>();
                            Expenses = new ObservableCollection<FinancialItemViewModel>();

                            double incomeTotal = 0, expenseTotal = 0;
                            foreach (var t in response.Transaction)
                            {
                                // A group with no Income entry gives a default pair whose null
                                // Value is read as an empty list.
                                var incomeTransactions = t.Value.Transactions.FirstOrDefault(p => p.Key.Equals(TransactionType.Income));
                                foreach (var transactionItem in incomeTransactions.Value ?? new List<YodleeTransactionGroup>())
                                {
                                    // Item rows carry this view model as ParentViewModel and their
                                    // transactions mapped to TransactionItemViewModel objects;
                                    // header rows get neither.
                                    Incomes.Add(new FinancialItemViewModel
                                    {
                                        Title = transactionItem.Category,
                                        Value = transactionItem.TotalValue,
                                        FinancialType = Models.Financial.Mockup.FinancialType.Income,
                                        IsPositive = true,
                                        ParentViewModel = this,
                                        TransactionItems = transactionItem.Items.Select(i => new TransactionItemViewModel
                                        {
                                            Label = i.Label,
                                            Value = i.Value,
                                            Currency = i.Currency,
                                            Date = i.Date,
                                            CategoryId = i.CategoryId,
                                            CategorySource = i.CategorySource,
                                            TransactionId = i.Id,
                                            Container = i.Container
                                        }).ToList()
                                    });
                                    // The income total adds TotalValue across every group, so two
                                    // groups with 1200 and 300 give a header value of 1500.
                                    incomeTotal += transactionItem.TotalValue;
                                }
                                // The same applies to the Expense entry.
                                var expenseTransactions = t.Value.Transactions.FirstOrDefault(p => p.Key.Equals(TransactionType.Expense));
                                foreach (var transactionItem in expenseTransactions.Value ?? new List<YodleeTransactionGroup>())
                                {
                                    Expenses.Add(new FinancialItemViewModel
                                    {
                                        Title = transactionItem.Category,
                                        Value = transactionItem.TotalValue,
                                        FinancialType = Models.Financial.Mockup.FinancialType.Expense,
                                        IsPositive = false,
                                        ParentViewModel = this,
                                        TransactionItems = transactionItem.Items.Select(i => new TransactionItemViewModel
                                        {
                                            Label = i.Label,
                                            Value = i.Value,
                                            Currency = i.Currency,
                                            Date = i.Date,
                                            CategoryId = i.CategoryId,
                                            CategorySource = i.CategorySource,
                                            TransactionId = i.Id,
                                            Container = i.Container
                                        }).ToList()
                                    });
                                    expenseTotal += transactionItem.TotalValue;
                                }

                            }
                            // Headers go in at index 0 only after all groups are read, so each
                            // total is final and each header is the first row of its list.
                            Incomes.Insert(0, new FinancialItemViewModel
                            {
                                Header = "Income",
                                HeaderIcon = "income",
                                IsHeader = true,
                                IsItem = false,
                                HeaderValue = incomeTotal,
                                IsPositive = true,
                            });
                            Expenses.Insert(0, new FinancialItemViewModel
                            {
                                Header = "Expenses",
                                HeaderIcon = "expense",
                                IsHeader = true,
                                IsItem = false,
                                HeaderValue = expenseTotal,
                                IsPositive = false
                            });

                            // Union yields Incomes first and then Expenses, skipping any element
                            // equal to one already yielded. The order is income header, incomes,
                            // expense header, expenses.
                            Financials = new ObservableCollection<FinancialItemViewModel>(Incomes.Union(Expenses));
                        }
                    }
                    else
                    {
                        // The tutorial text depends on whether the server message is exactly the
                        // NoTransactions constant; any other message asks the user to activate an
                        // account. Lists from an earlier load stay in place here.
                        if (response.Message.Equals(AppConstants.NoTransactions))
                        {
                            TutorialMessage = "Looks like there are no transactions, slide the menu from the left try changing the financial filter from SETTINGS menu";
                        }
                        else
                        {
                            TutorialMessage = "Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
                        }
                        IsNoData = true;
                        IsShowAvailableSection = !IsNoData;
                    }
                }
                else
                {
                    // The same choice is made when the response has no transaction collection at
                    // all.
                    if (response.Message.Equals(AppConstants.NoTransactions))
                    {
                        TutorialMessage = "Looks like there are no transactions, slide the menu from the left try changing the financial filter from SETTINGS menu";
                    }
                    else
                    {
                        TutorialMessage = "Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
                    }
                    IsNoData = true;
                    IsShowAvailableSection = !IsNoData;
                }
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert(string.Empty, ex.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty, "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public async Task ShowDetails(FinancialItemViewModel financial)
        {
            // Opens the detail page for one row, passing its title as the category, its
            // transaction list, and whether it is income.
            await NavigationService.Navigate<TransactionDetailViewModel, ExpenseItemViewModel>(new ExpenseItemViewModel
            {
                Category = financial.Title,
                TransactionItems = financial.TransactionItems,
                IsPositive = financial.IsPositive
            });
        }

        #endregion

        public void RefreshTimePeriod()
        {
            TitleText = AppSettings.IncomeRecurrance + " saving potential";
        }

        public void RefreshFinancialFilter()
        {
            Frequency = AppSettings.IncomeRecurrance;
            // DateTime.Parse reads the stored date under the current culture. Enum.Parse is
            // case-sensitive here, so the stored recurrence must match an IncomeRecurrance member
            // name exactly, or ArgumentException is thrown.
            PotentialSummary = HelperClasses.GetPotentialSummary(DateTime.Parse(AppSettings.LastCreditDate), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), AppSettings.IncomeRecurrance));
        }

        public IMvxAsyncCommand ChangeFinanceFilterCommand
        {
            get { return new MvxAsyncCommand(ChangeFinanceFilter); }
        }
        private async Task ChangeFinanceFilter()
        {
            // Reloads only when the filter page closes with true; a false result keeps the current
            // data.
            if (await NavigationService.Navigate<FinanceFilterViewModel, bool>())
            {
                LoadData();
            }
        }

        public IMvxAsyncCommand HideTutorialCommand
        {
            get { return new MvxAsyncCommand(HideTutorial); }
        }

        private async Task HideTutorial()
        {
            // The setting is saved first, so later instances also start with the tutorial hidden,
            // and then the data is reloaded.
            AppSettings.IsFirstVisitFinancialPage = IsFirstVisit = false;
            LoadData();
        }
    }
}
