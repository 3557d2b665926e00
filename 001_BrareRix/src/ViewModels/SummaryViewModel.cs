/*
 * Drives a summary screen that combines linked account balances, spending and saving figures built
 * from transactions, and the first current dream. Each time the view appears, LoadData runs
 * LoadAccounts, which may call LoadTransactions, and then runs LoadHighestDreams. That order
 * matters because the dream section reads the linked-account flag, the cached currency and
 * SavingAmount set by the earlier steps. LoadTransactions fills the amounts and the CacheService
 * copies, rebuilds Expenses through EvaluateExpenses and then sets the chart centre texts through
 * UpdateVisualization. The view sees results only through properties raised by SetProperty, and
 * the navigation commands pick a page from HasFinancialSection and the runtime platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Navigation;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data;
using BrareRix.ViewModels.Data.Items;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using BrareRix.CommandResults.Yodlee;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfChart.XForms;
using BrareRix.Pages;
using System.Globalization;
using Microsoft.AppCenter.Analytics;
using Device = Xamarin.Forms.Device;

namespace BrareRix.ViewModels
{
    /// <summary>
    /// Holds both the data state and the colour state of the summary screen. Most public properties
    /// exist only to be bound and raise change notifications through SetProperty with an explicit
    /// name string, so renaming a property means updating that string too, or the binding stops
    /// updating.
    /// </summary>
    public class SummaryViewModel : BaseViewModel
    {
        #region fields
        /// <summary>
        /// Source of the dream list read by LoadHighestDreams; the constructor also hands it this
        /// view model as ViewModelAction.
        /// </summary>
        private readonly IDreamRepository DreamRepository;
        /// <summary>
        /// Supplies accounts to LoadAccounts and transactions to LoadTransactions; like
        /// DreamRepository, it is given this view model as ViewModelAction.
        /// </summary>
        private readonly IYodleeRepository ServiceRepository;
        /// <summary>
        /// Turns the currency of a transaction entry into a symbol, in LoadTransactions and in
        /// EvaluateExpenses.
        /// </summary>
        private readonly IPlatformService PlatformService;
        /// <summary>
        /// Shared store for the currency, saving amount and available amount. LoadTransactions
        /// writes them, and LoadHighestDreams, UpdateVisualization and SegmentSelected read the
        /// currency back.
        /// </summary>
        private readonly ICacheService CacheService;
        #endregion

        /// <summary>
        /// Stores the injected services, registers this instance as ViewModelAction on both
        /// repositories, and takes the chart palette that EvaluateExpenses indexes into when it
        /// colours expense rows. No data is loaded here; loading waits for ViewAppeared.
        /// </summary>
        public SummaryViewModel(
            IMvxNavigationService navigationService,
            IDialogService dialogService,
            IDreamRepository dreamRepository,
            IYodleeRepository serviceRepository,
            IPlatformService platformService,
            ICacheService cacheService) : base(navigationService, dialogService)
        {
            DreamRepository = dreamRepository;
            ServiceRepository = serviceRepository;
            PlatformService = platformService;
            CacheService = cacheService;
            DreamRepository.ViewModelAction = this;
            ServiceRepository.ViewModelAction = this;
            Colors = HelperClasses.ChartColors;
        }

        #region variables
        /// <summary>
        /// True when the last GetAccounts call succeeded with a non-null account list, even an
        /// empty one or one with no active account. LoadHighestDreams copies it into the top dream,
        /// and CheckDreamStatus branches on that copy.
        /// </summary>
        private bool isLinkedAccount;
        /// <summary>
        /// Working flag for the current pass, separate from the bound HasTransactions.
        /// LoadTransactions clears it and sets it after a successful build, and the finally block
        /// of LoadAccounts copies it into HasTransactions.
        /// </summary>
        private bool hasTransactions;
        #endregion

        #region properties
        /// <summary>
        /// Set by Initialize only when the current page of the main navigation page is a
        /// DashBoardPage; otherwise it keeps whatever it held, which is null for a fresh instance.
        /// </summary>
        public DashBoardViewModel DashBoardViewModel { get; set; }
        /// <summary>
        /// Chart palette from HelperClasses; EvaluateExpenses passes it, together with a running
        /// row index, to HelperClasses.GetColor.
        /// </summary>
        public IList<Color> Colors { get; set; }
        #endregion

        #region BaseView implementatin

        public override void Prepare()
        {
            base.Prepare();
        }

        /// <summary>
        /// Finds the dashboard view model through the live page stack, not through navigation
        /// parameters. Both casts use as, so a main page of another type, or a different current
        /// page, just skips the assignment.
        /// </summary>
        public override Task Initialize()
        {
            var navPage = Application.Current.MainPage as NavigationPage;
            if (navPage != null)
            {
                var dashBoardPage = navPage.CurrentPage as DashBoardPage;
                if (dashBoardPage != null)
                {
                    DashBoardViewModel = dashBoardPage.ViewModel;
                }
            }
            return base.Initialize();
        }

        /// <summary>
        /// Reloads everything on each appearance. LoadData is async void, so base.ViewAppeared runs
        /// as soon as the first await inside LoadData yields, not after the data has arrived.
        /// </summary>
        public override void ViewAppeared()
        {
            LoadData();
            base.ViewAppeared();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            MessagingCenter.Instance.Unsubscribe<string>("SummaryViewModel", "Refresh");
        }
        #endregion

        #region Summary
        /// <summary>
        /// Expense rows for the spending chart, one per expense group across all transaction
        /// entries. EvaluateExpenses assigns a new empty collection each pass, so the view is first
        /// told of the new collection and then of each row as it is added.
        /// </summary>
        private ObservableCollection<ExpenseItemViewModel> mExpenses;
        public ObservableCollection<ExpenseItemViewModel> Expenses
        {
            get { return mExpenses; }
            set { SetProperty(ref mExpenses, value, "Expenses"); }
        }

        private List<Slide> mSlides;
        public List<Slide> Slides
        {
            get { return mSlides; }
            set { SetProperty(ref mSlides, value, "Slides"); }
        }

        /// <summary>
        /// In this class the Summary and Spending colours are written only by Filter, which always
        /// sets all four of them together as a mirrored pair.
        /// </summary>
        private Color mSummaryColor;
        public Color SummaryColor
        {
            get { return mSummaryColor; }
            set { SetProperty(ref mSummaryColor, value, "SummaryColor"); }
        }

        private bool mShowAds;
        public bool ShowAds
        {
            get { return mShowAds; }
            set { SetProperty(ref mShowAds, value, "ShowAds"); }
        }

        private Color mSummaryTextColor;
        public Color SummaryTextColor
        {
            get { return mSummaryTextColor; }
            set { SetProperty(ref mSummaryTextColor, value, "SummaryTextColor"); }
        }

        private Color mSpendingColor;
        public Color SpendingColor
        {
            get { return mSpendingColor; }
            set { SetProperty(ref mSpendingColor, value, "SpendingColor"); }
        }

        private Color mSpendingTextColor;
        public Color SpendingTextColor
        {
            get { return mSpendingTextColor; }
            set { SetProperty(ref mSpendingTextColor, value, "SpendingTextColor"); }
        }
        #endregion


        #region dream
        /// <summary>
        /// Built afresh by LoadHighestDreams from the first dream returned. When a later load finds
        /// no dreams, the old object stays here and HasHighestDream goes false instead.
        /// </summary>
        private DreamItemViewModel mHighestDream;
        public DreamItemViewModel HighestDream
        {
            get { return mHighestDream; }
            set { SetProperty(ref mHighestDream, value, "HighestDream"); }
        }

        /// <summary>
        /// Set by CheckDreamStatus from the sign of HighestDream.Percent, and only when the dream
        /// is marked as having linked accounts.
        /// </summary>
        private Color mCompletedTextColor;
        public Color CompletedTextColor
        {
            get { return mCompletedTextColor; }
            set { SetProperty(ref mCompletedTextColor, value, "CompletedTextColor"); }
        }

        private bool mHasHighestDream;
        public bool HasHighestDream
        {
            get { return mHasHighestDream; }
            set { SetProperty(ref mHasHighestDream, value, "HasHighestDream"); }
        }
        #endregion

        #region financial
        /// <summary>
        /// True only after LoadTransactions has found at least one transaction entry; each no-data
        /// branch there sets it false. The financial navigation commands read it to choose between
        /// the detail pages and the linked accounts page.
        /// </summary>
        private bool mHasFinancialSection;
        public bool HasFinancialSection
        {
            get { return mHasFinancialSection; }
            set { SetProperty(ref mHasFinancialSection, value, "HasFinancialSection"); }
        }

        /// <summary>
        /// LoadAccounts sets it true when the account list is non-empty and back to false when none
        /// of those accounts is active. Its final value decides ShowGoToLinkAccount in the finally
        /// block of LoadAccounts.
        /// </summary>
        private bool mHasLinkedAccounts;
        public bool HasLinkedAccounts
        {
            get => mHasLinkedAccounts;
            set => SetProperty(ref mHasLinkedAccounts, value, "HasLinkedAccounts");
        }

        private bool mShowGoToLinkAccount;
        public bool ShowGoToLinkAccount
        {
            get => mShowGoToLinkAccount;
            set => SetProperty(ref mShowGoToLinkAccount, value, "ShowGoToLinkAccount");
        }

        /// <summary>
        /// Hint for the accounts card. One message is used when no accounts are linked or the list
        /// is empty, and another when accounts exist but none is active.
        /// </summary>
        private string mAccountsTutorialMessage;
        public string AccountsTutorialMessage
        {
            get => mAccountsTutorialMessage;
            set => SetProperty(ref mAccountsTutorialMessage, value, "AccountsTutorialMessage");
        }

        /// <summary>
        /// Hint for the financial card, written by LoadTransactions in each branch that ends
        /// without data.
        /// </summary>
        private string mTutorialMessage;
        public string TutorialMessage
        {
            get => mTutorialMessage;
            set => SetProperty(ref mTutorialMessage, value, "TutorialMessage");
        }

        /// <summary>
        /// Centre texts of the spending chart. UpdateVisualization sets the period and the total,
        /// and SegmentSelected replaces the value and category when a segment is picked.
        /// </summary>
        private string mTotalSpentText;
        public string TotalSpentText
        {
            get { return mTotalSpentText; }
            set { SetProperty(ref mTotalSpentText, value, "TotalSpentText"); }
        }

        private string mSpendCenterValueText;
        public string SpendCenterValueText
        {
            get { return mSpendCenterValueText; }
            set { SetProperty(ref mSpendCenterValueText, value, "SpendCenterValueText"); }
        }

        private string mSpendCenterCategoryText;
        public string SpendCenterCategoryText
        {
            get { return mSpendCenterCategoryText; }
            set { SetProperty(ref mSpendCenterCategoryText, value, "SpendCenterCategoryText"); }
        }

        private bool mShowGoToAddDream;
        public bool ShowGoToAddDream
        {
            get => mShowGoToAddDream;
            set => SetProperty(ref mShowGoToAddDream, value, "ShowGoToAddDream");
        }

        /// <summary>
        /// The two account slots show the two active accounts with the highest Value. Each slot has
        /// a name, a value text, a sign-based colour and a pair of opposite visibility flags, and
        /// every switch case in LoadAccounts sets those flags together.
        /// </summary>
        private string mAccount1Name;
        public string Account1Name
        {
            get { return mAccount1Name; }
            set { SetProperty(ref mAccount1Name, value, "Account1Name"); }
        }

        private bool mAccount1ShowActive;
        public bool Account1ShowActive
        {
            get { return mAccount1ShowActive; }
            set { SetProperty(ref mAccount1ShowActive, value, "Account1ShowActive"); }
        }

        private bool mAccount1ShowInActive;
        public bool Account1ShowInActive
        {
            get { return mAccount1ShowInActive; }
            set { SetProperty(ref mAccount1ShowInActive, value, "Account1ShowInActive"); }
        }

        private string mAccount1Value;
        public string Account1Value
        {
            get { return mAccount1Value; }
            set { SetProperty(ref mAccount1Value, value, "Account1Value"); }
        }

        private Color mAccount1TextColor;
        public Color Account1TextColor
        {
            get { return mAccount1TextColor; }
            set { SetProperty(ref mAccount1TextColor, value, "Account1TextColor"); }
        }

        private string mAccount2Name;
        public string Account2Name
        {
            get { return mAccount2Name; }
            set { SetProperty(ref mAccount2Name, value, "Account2Name"); }
        }

        private string mAccount2Value;
        public string Account2Value
        {
            get { return mAccount2Value; }
            set { SetProperty(ref mAccount2Value, value, "Account2Value"); }
        }

        private bool mAccount2ShowActive;
        public bool Account2ShowActive
        {
            get { return mAccount2ShowActive; }
            set { SetProperty(ref mAccount2ShowActive, value, "Account2ShowActive"); }
        }

        private bool mAccount2ShowInActive;
        public bool Account2ShowInActive
        {
            get { return mAccount2ShowInActive; }
            set { SetProperty(ref mAccount2ShowInActive, value, "Account2ShowInActive"); }
        }

        private Color mAccount2TextColor;
        public Color Account2TextColor
        {
            get { return mAccount2TextColor; }
            set { SetProperty(ref mAccount2TextColor, value, "Account2TextColor"); }
        }

        /// <summary>
        /// Written in the finally block of LoadData, so it shows the local time of the last
        /// attempt, whether or not it succeeded.
        /// </summary>
        private string mLastSyncText;
        public string LastSyncText
        {
            get { return mLastSyncText; }
            set { SetProperty(ref mLastSyncText, value, "LastSyncText"); }
        }

        /// <summary>
        /// ShowNoTransaction and HasTransactions are set only in the finally block of LoadAccounts,
        /// and both branches there make them opposites.
        /// </summary>
        private bool mShowNoTransaction;
        public bool ShowNoTransaction
        {
            get { return mShowNoTransaction; }
            set { SetProperty(ref mShowNoTransaction, value, "ShowNoTransaction"); }
        }

        private bool mHasTransactions;
        public bool HasTransactions
        {
            get { return mHasTransactions; }
            set { SetProperty(ref mHasTransactions, value, "HasTransactions"); }
        }

        /// <summary>
        /// After any switch case in LoadAccounts, at most one of HasOneActiveAccounts and
        /// HasTwoActiveAccounts is true; both are false when no account is active.
        /// </summary>
        private bool mHasOneActiveAccounts;
        public bool HasOneActiveAccounts
        {
            get { return mHasOneActiveAccounts; }
            set { SetProperty(ref mHasOneActiveAccounts, value, "HasOneActiveAccounts"); }
        }

        private bool mHasTwoActiveAccounts;
        public bool HasTwoActiveAccounts
        {
            get { return mHasTwoActiveAccounts; }
            set { SetProperty(ref mHasTwoActiveAccounts, value, "HasTwoActiveAccounts"); }
        }

        /// <summary>
        /// The expression body builds a new command object on every read of the property; the
        /// command parameter selects which tab is highlighted.
        /// </summary>
        public IMvxCommand FilterCommand => new MvxCommand<SummaryFilter>(Filter);

        /// <summary>
        /// Highlights one of two tabs by swapping background and text colours. Summary gets the
        /// first pair, and Spending, like any other value that reaches the default label, gets the
        /// mirrored pair. LoadHighestDreams calls this with Summary on each load, so every reload
        /// returns the screen to the Summary tab.
        /// </summary>
        private void Filter(SummaryFilter filter)
        {
            switch (filter)
            {
                case SummaryFilter.Summary:
                    {
                        SummaryColor = Color.FromHex("#29ABDF");
                        SummaryTextColor = Color.FromHex("#FFFFFF");
                        SpendingColor = Color.FromHex("#FFFFFF");
                        SpendingTextColor = Color.FromHex("#98A4B4");
                        break;
                    }
                case SummaryFilter.Spending:
                default:
                    SpendingColor = Color.FromHex("#29ABDF");
                    SpendingTextColor = Color.FromHex("#FFFFFF");
                    SummaryColor = Color.FromHex("#FFFFFF");
                    SummaryTextColor = Color.FromHex("#98A4B4");
                    break;
            }
        }

        /// <summary>
        /// Currency symbol used in SavingAmountText and AvailableAmountText and as the prefix of
        /// the account values. LoadTransactions sets it from the first transaction entry.
        /// </summary>
        public string Currency { get; set; }

        private double mSavingAmount;
        public double SavingAmount
        {
            get { return mSavingAmount; }
            // Setting the amount also rewrites its colour and text, so Currency has to be assigned
            // first; LoadTransactions does that on the line before. A value of 0 is not above zero
            // and takes the second colour, like a negative value. With Currency "$", the text is
            // "$ " followed by the ToShortString form of the value.
            set
            {
                SetProperty(ref mSavingAmount, value, "SavingAmount");
                SavingAmountTextColor = value > 0 ? Color.FromHex("#00B8A9") : Color.FromHex("#F6416C");
                SavingAmountText = string.Format("{0} {1}", Currency, value.ToShortString());
            }
        }

        private string mSavingAmountText;
        public string SavingAmountText
        {
            get { return mSavingAmountText; }
            set { SetProperty(ref mSavingAmountText, value, "SavingAmountText"); }
        }

        private Color mSavingAmountTextColor;
        public Color SavingAmountTextColor
        {
            get { return mSavingAmountTextColor; }
            set { SetProperty(ref mSavingAmountTextColor, value, "SavingAmountTextColor"); }
        }

        private string mSavingRecurrance;
        public string SavingRecurrance
        {
            get { return mSavingRecurrance; }
            set { SetProperty(ref mSavingRecurrance, value, "SavingRecurrance"); }
        }

        /// <summary>
        /// Works like SavingAmount: the setter derives the colour and the "{Currency} {amount}"
        /// text, so Currency must already be set when it runs.
        /// </summary>
        private double mAvailableAmount;
        public double AvailableAmount
        {
            get { return mAvailableAmount; }
            set
            {
                SetProperty(ref mAvailableAmount, value, "AvailableAmount");
                AvailableAmountTextColor = value > 0 ? Color.FromHex("#00B8A9") : Color.FromHex("#F6416C");
                AvailableAmountText = string.Format("{0} {1}", Currency, value.ToShortString());
            }
        }

        private Color mAvailableAmountTextColor;
        public Color AvailableAmountTextColor
        {
            get { return mAvailableAmountTextColor; }
            set { SetProperty(ref mAvailableAmountTextColor, value, "AvailableAmountTextColor"); }
        }

        private string mAvailableAmountText;
        public string AvailableAmountText
        {
            get { return mAvailableAmountText; }
            set { SetProperty(ref mAvailableAmountText, value, "AvailableAmountText"); }
        }

        /// <summary>
        /// CheckDreamStatus sets these three status sections and ShowLinkAccountSection together,
        /// and it leaves exactly one of the four true.
        /// </summary>
        private bool mShowCanReachDreamSection;
        public bool ShowCanReachDreamSection
        {
            get { return mShowCanReachDreamSection; }
            set { SetProperty(ref mShowCanReachDreamSection, value, "ShowCanReachDreamSection"); }
        }

        private bool mShowCannotReachDreamSection;
        public bool ShowCannotReachDreamSection
        {
            get { return mShowCannotReachDreamSection; }
            set { SetProperty(ref mShowCannotReachDreamSection, value, "ShowCannotReachDreamSection"); }
        }

        private bool mShowAvailableSection;
        public bool ShowAvailableSection
        {
            get { return mShowAvailableSection; }
            set { SetProperty(ref mShowAvailableSection, value, "ShowAvailableSection"); }
        }

        private bool mShowLinkAccountSection;
        public bool ShowLinkAccountSection
        {
            get { return mShowLinkAccountSection; }
            set { SetProperty(ref mShowLinkAccountSection, value, "ShowLinkAccountSection"); }
        }

        /// <summary>
        /// Progress flag for the view. LoadData sets it to 0 before loading and to 1 in its finally
        /// block, so it also reaches 1 after a failure.
        /// </summary>
        private double mIsLoaded;
        public double IsLoaded
        {
            get => mIsLoaded;
            set => SetProperty(ref mIsLoaded, value, "IsLoaded");
        }
        #endregion

        #region command
        #region dream
        public IMvxAsyncCommand GoToDreamDashboardCommand => new MvxAsyncCommand(GoToDreamDashboard);

        /// <summary>
        /// Like the other navigation commands, it pushes the page through NavigationService on
        /// Android and goes through the ClearStackAndNavigateToPage extension on every other
        /// platform.
        /// </summary>
        private async Task GoToDreamDashboard()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await NavigationService.Navigate<DreamDashboardViewModel>();
            }
            else
            {
                await this.ClearStackAndNavigateToPage<DreamDashboardViewModel>();
            }
        }

        public IMvxAsyncCommand GoToAddDreamCommand => new MvxAsyncCommand(GoToAddDream);

        private async Task GoToAddDream()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await NavigationService.Navigate<AddNewDreamViewModel>();
            }
            else
            {
                await this.ClearStackAndNavigateToPage<AddNewDreamViewModel>();
            }
        }
        #endregion

        #region financial
        public IMvxAsyncCommand GoToFinancialManagementCommand => new MvxAsyncCommand(GoToFinancialManagement);

        /// <summary>
        /// Opens the financial overview only when the last transaction load produced data;
        /// otherwise it sends the user to the linked accounts page instead.
        /// </summary>
        private async Task GoToFinancialManagement()
        {

            if (HasFinancialSection)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await NavigationService.Navigate<FinancialViewModel>();
                }
                else
                {
                    await this.ClearStackAndNavigateToPage<FinancialViewModel>();
                }
            }
            else
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await NavigationService.Navigate<LinkedAccountsViewModel>();
                }
                else
                {
                    await this.ClearStackAndNavigateToPage<LinkedAccountsViewModel>();
                }
            }
        }

        public IMvxAsyncCommand GoToExpenseVisualisationCommand => new MvxAsyncCommand(GoToExpenseVisualisation);

        /// <summary>
        /// Uses the same HasFinancialSection gate as GoToFinancialManagement, with the expense
        /// visualisation page as the target when data exists.
        /// </summary>
        private async Task GoToExpenseVisualisation()
        {
            if (HasFinancialSection)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await NavigationService.Navigate<ExpenseVisualisationViewModel>();
                }
                else
                {
                    await this.ClearStackAndNavigateToPage<ExpenseVisualisationViewModel>();
                }
            }
            else
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await NavigationService.Navigate<LinkedAccountsViewModel>();
                }
                else
                {
                    await this.ClearStackAndNavigateToPage<LinkedAccountsViewModel>();
                }
            }
        }

        public IMvxAsyncCommand GoToSpendingVisualisationCommand => new MvxAsyncCommand(GoToSpendingVisualisation);

        /// <summary>
        /// Opens the same expense visualisation page as GoToExpenseVisualisation but does not check
        /// HasFinancialSection, so it navigates even when no transactions were loaded.
        /// </summary>
        private async Task GoToSpendingVisualisation()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await NavigationService.Navigate<ExpenseVisualisationViewModel>();

            }
            else
            {
                await this.ClearStackAndNavigateToPage<ExpenseVisualisationViewModel>();
            }
        }

        public IMvxAsyncCommand GoToFinancialFilterCommand => new MvxAsyncCommand(GoToFinancialFilter);

        /// <summary>
        /// Waits for the filter page to close and return its bool result, then reloads everything.
        /// The result is not inspected, so the reload happens on any return. LoadData is async
        /// void, so this command finishes once the reload has started.
        /// </summary>
        private async Task GoToFinancialFilter()
        {
            await NavigationService.Navigate<FinanceFilterViewModel, bool>();
            LoadData();
        }

        public IMvxAsyncCommand LinkAccountsCommand => new MvxAsyncCommand(LinkAccounts);

        /// <summary>
        /// Direct route to the linked accounts page, with no condition.
        /// </summary>
        private async Task LinkAccounts()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await NavigationService.Navigate<LinkedAccountsViewModel>();
            }
            else
            {
                await this.ClearStackAndNavigateToPage<LinkedAccountsViewModel>();
            }
        }
        #endregion
        #endregion

        #region data loading

        /// <summary>
        /// Entry point for a full refresh. It is async void so that ViewAppeared and the commands
        /// can start it without awaiting, which means every exception has to be handled here. Each
        /// one is either shown as the network message or tracked and shown as a generic retry
        /// alert.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                ShowLoading();
                // Reset to 0 before the first await so the view sees the load start.
                IsLoaded = 0;
                // Accounts must load before dreams. LoadAccounts sets isLinkedAccount and, through
                // LoadTransactions, CacheService.Currency and SavingAmount, and LoadHighestDreams
                // and CheckDreamStatus read all three.
                await LoadAccounts();
                await LoadHighestDreams();
            }
            catch (Helper.NoInternetException ex)
            {
                // The exception message itself is shown, under an empty title.
                await DisplayAlert("", ex.Message, "Close");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert(App.AppName, "Unable to process your request, please retry", "Close");
            }
            finally
            {
                // Runs after success and after either alert, so the spinner hides, IsLoaded
                // becomes 1 and the sync text is refreshed even when nothing loaded.
                HideLoading();
                IsLoaded = 1;
                // Uses the local clock with the format MMM dd hh:mm:ss, where hh is the 12-hour
                // hour field.
                LastSyncText = "Last synced " + DateTime.Now.ToString("MMM dd hh:mm:ss");
            }
        }

        /// <summary>
        /// Fills the two account slots and, when at least one account is active, hands over to
        /// LoadTransactions. Whatever branch ran, its finally block then derives the link prompt
        /// and the transaction flags from the results.
        /// </summary>
        private async Task LoadAccounts()
        {
            try
            {
                ShowLoading();
                var response = await ServiceRepository.GetAccounts();
                // A successful response with an empty list still counts as linked here; the Count
                // check below separates that case.
                isLinkedAccount = response.IsSuccess && response.Account != null;
                if (isLinkedAccount)
                {
                    if (response.Account.Count > 0)
                    {
                        HasLinkedAccounts = true;
                        // Keeps only active accounts, highest Value first, and takes at most two.
                        // For active values 500, -20 and 1200 the list is 1200 then 500, and -20
                        // is dropped.
                        var list = response.Account.Where(a => a.IsActive)
                            .OrderByDescending(ac => ac.Value)
                            .Take(2)
                            .Select(r => new LinkedAccountItemViewModel
                            {
                                Id = r.Id,
                                ProviderAccountId = r.ProviderAccountId,
                                ProviderId = r.ProviderId,
                                Type = r.Type,
                                Container = r.Container,
                                AccountNumber = r.AccountNumber,
                                DisplayName = r.DisplayName,
                                Value = r.Value,
                                Currency = r.Currency,
                                IsAsset = r.IsAsset,
                                AccountName = r.AccountName,
                                ProviderName = r.ProviderName,
                                IsActive = r.IsActive,
                                ParentViewModel = this
                            }).ToList();

                        // Take(2) limits Count to 0, 1 or 2, so these three cases cover every
                        // outcome.
                        switch (list.Count)
                        {
                            // Accounts exist but none is active. Both slots show their inactive
                            // state, and HasLinkedAccounts is turned back off so the finally block
                            // shows the link prompt. LoadTransactions(false) only writes the
                            // no-active-account hint and clears HasFinancialSection.
                            case 0:
                                Account1ShowActive = false;
                                Account1ShowInActive = true;
                                Account2ShowActive = false;
                                Account2ShowInActive = true;

                                HasOneActiveAccounts = false;
                                HasTwoActiveAccounts = false;
                                HasLinkedAccounts = false;
                                AccountsTutorialMessage = "Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
                                await LoadTransactions(false);
                                break;
                            case 1:
                                Account1Name = list[0].AccountName;
                                // The symbol comes from the Currency property as it stands before
                                // this pass's LoadTransactions runs, because that call comes after
                                // this line and sets Currency.
                                Account1Value = Currency.GetCurrencySymbol() + list[0].Value.ToShortString();
                                Account1ShowActive = true;
                                Account1ShowInActive = false;
                                // A zero balance is not above zero and takes the second colour.
                                Account1TextColor = list[0].Value > 0
                                    ? Color.FromHex("#00B8A9")
                                    : Color.FromHex("#F6416C");

                                Account2ShowActive = false;
                                Account2ShowInActive = true;

                                HasOneActiveAccounts = true;
                                HasTwoActiveAccounts = false;
                                await LoadTransactions(true);
                                break;

                            case 2:
                                // Slot 1 holds the larger of the two values because of the
                                // descending order.
                                Account1Name = list[0].AccountName;
                                Account1Value = Currency.GetCurrencySymbol() + list[0].Value.ToShortString();

                                Account2Name = list[1].AccountName;
                                Account2Value = Currency.GetCurrencySymbol() + list[1].Value.ToShortString();

                                Account1ShowActive = true;
                                Account1ShowInActive = false;
                                Account1TextColor = list[0].Value > 0
                                    ? Color.FromHex("#00B8A9")
                                    : Color.FromHex("#F6416C");
                                Account2TextColor = list[1].Value > 0
                                    ? Color.FromHex("#00B8A9")
                                    : Color.FromHex("#F6416C");

                                Account2ShowActive = true;
                                Account2ShowInActive = false;

                                HasOneActiveAccounts = false;
                                HasTwoActiveAccounts = true;
                                await LoadTransactions(true);
                                break;
                        }
                    }
                    else
                    {
                        // Successful response whose account list is empty.
                        AccountsTutorialMessage = "Press me to connect your accounts and find out your saving potential";
                        HasLinkedAccounts = false;
                    }
                }
                else
                {
                    // Failed response or null list. LoadTransactions is not called in this branch
                    // or in the empty-list branch above.
                    AccountsTutorialMessage = "Press me to connect your accounts and find out your saving potential";
                    HasLinkedAccounts = false;
                }
            }
            catch (Exception e)
            {
                // The error is tracked and shown, and the finally block still runs with whatever
                // flags were set before the failure.
                Crashes.TrackError(e);
                await DisplayAlert(App.AppName, "We're unable to get accounts, refresh to retry", "Close");
            }
            finally
            {
                // When HasLinkedAccounts is false, the prompt is shown and the transaction flags
                // are forced to "no transactions", whatever LoadTransactions may have left.
                ShowGoToLinkAccount = !HasLinkedAccounts;
                if (ShowGoToLinkAccount)
                {
                    // In this branch ShowGoToLinkAccount is true, so HasTransactions becomes false
                    // and ShowNoTransaction true.
                    HasTransactions = !ShowGoToLinkAccount;
                    ShowNoTransaction = ShowGoToLinkAccount;
                }
                else
                {
                    // LoadTransactions clears hasTransactions and sets it when this load found
                    // transactions.
                    HasTransactions = hasTransactions;
                    ShowNoTransaction = !hasTransactions;
                }
                HideLoading();
            }
        }

        /// <summary>
        /// When hasActiveAccounts is true, loads transactions and turns them into amounts, cached
        /// values and the expense list. Every branch without data sets HasFinancialSection false
        /// and picks a hint. Exceptions are only tracked, without an alert, and leave the
        /// properties as far as they had been written.
        /// </summary>
        private async Task LoadTransactions(bool hasActiveAccounts)
        {
            try
            {
                ShowLoading();
                // Cleared first so that a pass which ends early or fails never reports
                // transactions from an earlier pass.
                hasTransactions = false;
                if (hasActiveAccounts)
                {
                    YodleeTransactionResponse response = await ServiceRepository.GetTransactions();
                    if (response.IsSuccess)
                    {
                        // This is checked before the null and count checks. The return still runs
                        // the finally block, so the spinner is hidden.
                        if (response.Message == AppConstants.NoTransactions)
                        {
                            HasFinancialSection = false;
                            TutorialMessage =
                                "Looks like there are no transactions, slide the menu from the left try chaning the financial filter from SETTINGS menu";
                            return;
                        }
                        if (response.Transaction != null)
                        {
                            if (response.Transaction.Count > 0)
                            {
                                // Both totals run over every transaction entry. For two entries
                                // with balances 300 and 200 and saving potentials 50 and -10,
                                // AvailableAmount is 500 and SavingAmount is 40.
                                var availableAmount = response.Transaction.Sum(t => t.Value.CummulativeBalance);
                                var savingPotential = response.Transaction.Sum(t => t.Value.SavingPotential);
                                // The currency of the first entry stands for all of them.
                                var currency = response.Transaction.FirstOrDefault().Value.Currency;
                                // Currency is assigned before SavingAmount and AvailableAmount
                                // because their setters build text from it. The cache gets the
                                // same symbol for the dream and chart code.
                                CacheService.Currency = Currency = PlatformService.GetCurrencySymbol(currency);
                                CacheService.SavingAmount = SavingAmount = savingPotential;
                                CacheService.AvailableAmount = availableAmount;
                                AvailableAmount = availableAmount;
                                HasFinancialSection = true;
                                // Expenses must be rebuilt before UpdateVisualization, which sums
                                // Expenses for the centre text.
                                EvaluateExpenses(response);
                                UpdateVisualization();
                                // This is set before the recurrence text. If Enum.Parse below
                                // throws on a stored value that is not an IncomeRecurrance name,
                                // the catch only tracks the error and the pass still counts as
                                // having transactions.
                                hasTransactions = true;

                                // Parses the stored recurrence name into the enum and asks it for
                                // a summary phrase built with "per".
                                SavingRecurrance = ((IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), AppSettings.IncomeRecurrance))
                                    .GetPotentialSummary("per");
                            }
                            else
                            {
                                // The transaction set is non-null but empty.
                                HasFinancialSection = false;
                                TutorialMessage =
                                    "Looks like there are no transactions, slide the menu from the left try chaning the financial filter from SETTINGS menu";
                            }
                        }
                        else
                        {
                            // For a null transaction set, the hint is chosen by comparing Message
                            // with AppConstants.NoTransactions.
                            HasFinancialSection = false;
                            if (response.Message.Equals(AppConstants.NoTransactions))
                                TutorialMessage =
                                    "Looks like there are no transactions, slide the menu from the left try chaning the financial filter from SETTINGS menu";
                            else
                                TutorialMessage =
                                    "Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
                        }
                    }
                    else
                    {
                        // IsSuccess is false in this branch, so responseText is Errors[0].
                        var responseText = response.IsSuccess ? response.Message : response.Errors[0];
                        Crashes.TrackError(new Exception("Get accounts response: " + responseText));
                        HasFinancialSection = false;
                        if (response.Message.Equals(AppConstants.NoTransactions))
                            TutorialMessage =
                                "Looks like there are no transactions, slide the menu from the left try chaning the financial filter from SETTINGS menu";
                        else
                            TutorialMessage =
                                "Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
                    }
                }
                else
                {
                    // No active account, so no request is made.
                    HasFinancialSection = false;
                    TutorialMessage =
                        "Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
                }
            }
            catch (Exception e)
            {
                // Tracked only; unlike LoadAccounts, no alert is shown here.
                Crashes.TrackError(e);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Treats the first dream returned for DreamFilter.Current in DreamOrder.Ascending as the
        /// top dream, builds its view model from the stored dream and then sets the dream status
        /// sections. It also resets the tab highlight to Summary.
        /// </summary>
        private async Task LoadHighestDreams()
        {
            try
            {
                ShowLoading();
                var response = await DreamRepository.GetDreams(DreamFilter.Current, DreamOrder.Ascending);
                if (response.IsSuccess)
                {
                    // An empty list turns the dream card off but leaves the previous HighestDream
                    // object in place.
                    HasHighestDream = response.Dreams.Count > 0;
                    if (HasHighestDream)
                    {
                        var dream = response.Dreams.First();
                        HighestDream = new DreamItemViewModel();
                        HighestDream.Id = dream.Id;
                        HighestDream.Title = dream.Title;
                        // The currency comes from the cache, which LoadTransactions fills earlier
                        // in the same LoadData pass when it finds transactions.
                        HighestDream.Currency = CacheService.Currency;
                        HighestDream.Cost = dream.Cost;
                        HighestDream.Category = dream.Category;
                        HighestDream.Description = dream.Description;
                        // Stored dates are converted to local time for display.
                        HighestDream.TargetDate = dream.TargetDate.ToLocalTime();
                        HighestDream.Priority = dream.Priority;
                        HighestDream.IsCompleted = dream.IsComplete;
                        HighestDream.ParentViewModel = this;
                        HighestDream.IsHighestPriority = true;
                        // Copied from LoadAccounts, so it is true for any successful account
                        // response with a list, including one with no active account.
                        HighestDream.IsLinkedAccounts = isLinkedAccount;
                        // RealCost starts equal to Cost before Calculate runs.
                        HighestDream.RealCost = dream.Cost;
                        HighestDream.Calculate();
                        // Must run after Calculate, because it reads HighestDream.Percent.
                        CheckDreamStatus();
                    }
                }
                else
                {
                    // Only the first error is tracked. HasHighestDream keeps its previous value,
                    // and ShowGoToAddDream below follows that value.
                    Crashes.TrackError(new Exception(response.Errors[0]));
                }
                // Skipped, like the Filter call, when an exception is thrown above.
                ShowGoToAddDream = !HasHighestDream;

                Filter(SummaryFilter.Summary);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Chooses exactly one of four sections. With linked accounts, a Percent of exactly 100
        /// shows the reachable section. Otherwise a SavingAmount of zero or less shows the
        /// unreachable one, and any positive SavingAmount shows the available section. For example,
        /// Percent 60 with SavingAmount 40 shows the available section, and Percent 60 with
        /// SavingAmount 0 shows the unreachable one. Without linked accounts, only the link section
        /// is shown.
        /// </summary>
        private void CheckDreamStatus()
        {
            if (HighestDream.IsLinkedAccounts)
            {
                ShowLinkAccountSection = false;
                // The comparison is exact, so a Percent just under 100 falls through to the
                // savings checks.
                if (HighestDream.Percent == 100)
                {
                    ShowAvailableSection = false;
                    ShowCanReachDreamSection = true;
                    ShowCannotReachDreamSection = false;
                }
                else if (SavingAmount <= 0)
                {
                    ShowAvailableSection = false;
                    ShowCanReachDreamSection = false;
                    ShowCannotReachDreamSection = true;
                }
                else
                {
                    ShowAvailableSection = true;
                    ShowCanReachDreamSection = false;
                    ShowCannotReachDreamSection = false;
                }

                // A negative Percent takes the first colour; zero and above take the second.
                CompletedTextColor = HighestDream.Percent < 0
                        ? Color.FromHex("#F6416C") : Color.FromHex("#00B8A9");
            }
            else
            {
                ShowLinkAccountSection = true;
                ShowAvailableSection = false;
                ShowCanReachDreamSection = false;
                ShowCannotReachDreamSection = false;
            }
        }

        /// <summary>
        /// Rebuilds Expenses from the Expense groups of every transaction entry, one row per group.
        /// Any missing or empty level makes it return before Expenses is replaced, and an exception
        /// part way through leaves the rows added so far.
        /// </summary>
        private void EvaluateExpenses(YodleeTransactionResponse transactionResponse)
        {
            try
            {
                if (transactionResponse == null)
                    return;
                if (transactionResponse.Transaction == null)
                    return;
                if (transactionResponse.Transaction.Values == null)
                    return;
                if (transactionResponse.Transaction.Values.Count() == 0)
                    return;

                // The symbol of the first entry's currency is used for every row.
                var currency = PlatformService.GetCurrencySymbol(transactionResponse.Transaction.Values
                    .FirstOrDefault().Currency);
                Expenses = new ObservableCollection<ExpenseItemViewModel>();
                // index runs across all entries, so palette colours continue from one entry to the
                // next instead of restarting.
                var index = 0;
                var sumValue = 0.0;
                foreach (var item in transactionResponse.Transaction)
                {
                    // An entry with no Expense group, such as income only, adds no rows.
                    var expenseGroups = item.Value.Transactions.FirstOrDefault(t => t.Key.Equals(TransactionType.Expense)).Value ?? new List<YodleeTransactionGroup>();
                    // Percent is relative to this entry's expense total, not to the total of all
                    // entries. Groups of 75 and 25 give 75 and 25 percent, and a total of zero or
                    // less gives 0 percent for each row.
                    sumValue = expenseGroups.Sum(t => t.TotalValue);
                    foreach (var expenseGroup in expenseGroups)
                    {
                        // Each row also carries its transaction items as TransactionItemViewModel
                        // objects, with the item Id copied into TransactionId.
                        Expenses.Add(new ExpenseItemViewModel
                        {
                            Category = expenseGroup.Category,
                            Value = expenseGroup.TotalValue,
                            Currency = currency,
                            Percent = sumValue <= 0 ? 0 : (expenseGroup.TotalValue / sumValue) * 100,
                            ModelColor = HelperClasses.GetColor(Colors, index),
                            TransactionItems = expenseGroup.Items.Select(i => new TransactionItemViewModel
                            {
                                Label = i.Label,
                                Value = i.Value,
                                Currency = i.Currency,
                                Date = i.Date,
                                CategoryId = i.CategoryId,
                                CategorySource = i.CategorySource,
                                TransactionId = i.Id,
                                Container = i.Container
                            }).ToList(),
                            ParentViewModel = this
                        });
                        index++;
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Sets the period text from the From and To settings and the centre value from the sum of
        /// all Expenses. Both settings must be in yyyy-MM-dd form, or ParseExact throws into the
        /// catch of LoadTransactions. Days are the whole-day difference, so a From ten days before
        /// To gives 10.
        /// </summary>
        private void UpdateVisualization()
        {
            var start = DateTime.ParseExact(AppSettings.From, "yyyy-MM-dd",
                CultureInfo.InvariantCulture);

            var end = DateTime.ParseExact(AppSettings.To, "yyyy-MM-dd",
                CultureInfo.InvariantCulture);
            var days = (int)(end - start).TotalDays;

            TotalSpentText = $"Total spent in {days} days";

            var currency = CacheService.Currency;
            var sum = Expenses.Sum(ex => ex.Value);
            // No space is put between the symbol and the amount here, unlike SavingAmountText.
            SpendCenterValueText = currency + sum.ToShortString();
        }
        #endregion

        #region Supports
        /// <summary>
        /// Called with a chart segment index, where -1 means no segment is selected and restores
        /// the overall total. Any other index must be within Expenses. Rows at 5 percent or less
        /// are shown together as Others: with rows at 60, 30, 4 and 3 percent, selecting either of
        /// the last two shows Others and the sum of both their values. Because Percent is computed
        /// per transaction entry, Others can gather rows from different entries.
        /// </summary>
        public void SegmentSelected(int preIndex, int currentIndex)
        {
            var currency = CacheService.Currency;
            if (currentIndex == -1)
            {
                SpendCenterCategoryText = string.Empty;
                var sum = Expenses.Sum(ex => ex.Value);
                SpendCenterValueText = currency + sum.ToShortString();
            }
            else
            {
                var item = Expenses[currentIndex];
                if (item.Percent <= 5)
                {
                    SpendCenterCategoryText = "Others";
                    var sum = Expenses.Where(e => e.Percent <= 5).Sum(ex => ex.Value);
                    SpendCenterValueText = currency + sum.ToShortString();
                }
                else
                {
                    SpendCenterCategoryText = item.Category;
                    SpendCenterValueText = currency + item.Value.ToShortString();
                }
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Ignores its string argument and starts a full reload through LoadData without awaiting
        /// it.
        /// </summary>
        private void Handle(string obj)
        {
            LoadData();
        }
        #endregion

    }
}
