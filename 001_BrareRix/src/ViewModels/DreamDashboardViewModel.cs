/*
 * Drives the dreams dashboard: it fetches linked accounts and dreams, builds the item view models,
 * and keeps the summary texts, tab state and colours bound to the view in step. LoadData runs
 * LoadAccounts first, which writes the currency, available and saving amounts into the cache
 * service; LoadDreams then reads those cached values into each item and into UpdateTotalDream. The
 * two ordered lists, CurrentDreams and CompletedDreams, are the shared state that editing,
 * completing and reordering modify in place. After any such change, UpdateRealCost recomputes each
 * current dream's running cost and UpdateTotalDream and UpdateCompletedDreams refresh the totals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.CommandResults;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Device = Xamarin.Forms.Device;

namespace BrareRix.ViewModels
{
    /// <summary>
    /// Screen model for the current and completed dream tabs, with totals and account-dependent
    /// projections.
    /// </summary>
    public class DreamDashboardViewModel : BaseViewModel
    {
        private readonly IDreamRepository DreamRepository;
        private readonly ICacheService CacheService;
        private readonly IYodleeRepository ServiceRepository;
        private readonly IPlatformService PlatformService;

        /// <summary>
        /// Set by LoadAccounts and read by LoadDreams, UpdateTotalDream and each item, so accounts
        /// must load before dreams for the projections to reflect the linked state.
        /// </summary>
        private bool IsLinkedAccounts = false;
        public DashBoardViewModel DashBoardViewModel { get; set; }

        public DreamDashboardViewModel(IMvxNavigationService navigationService,
        IDialogService dialogService, IDreamRepository dreamRepository,
        ICacheService cacheService, IYodleeRepository serviceRepository,
            IPlatformService platformService)
        : base(navigationService, dialogService)
        {
            DreamRepository = dreamRepository;
            CacheService = cacheService;
            ServiceRepository = serviceRepository;
            PlatformService = platformService;

            // Both repositories are handed a reference to this view model; this is done only after
            // the fields are assigned.
            DreamRepository.ViewModelAction = this;
            ServiceRepository.ViewModelAction = this;
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            // DashBoardViewModel is filled only when the main page is a NavigationPage whose
            // current page is a DashBoardPage; otherwise it stays null.
            var navigationPage = Application.Current.MainPage as NavigationPage;
            if (navigationPage != null)
            {
                var dashBoardPage = navigationPage.CurrentPage as DashBoardPage;
                if (dashBoardPage != null)
                {
                    DashBoardViewModel = dashBoardPage.ViewModel;
                }
            }

            // LoadData is async void and not awaited, so Initialize returns and the event is
            // tracked before the data has arrived.
            LoadData();
            AppManager.Instance.TrackEvent("Navigate to Dreams");
            return base.Initialize();
        }

        /// <summary>
        /// Shared reload entry point, also used after a priority change or a finance filter change.
        /// Loading is hidden in finally on every path, including failures.
        /// </summary>
        public async void LoadData()
        {
            try
            {
                ShowLoading();

                // Accounts load before dreams because LoadDreams copies the cached currency and
                // linked flag into every item.
                await LoadAccounts();

                await LoadDreams();
            }
            catch (NoInternetException ex)
            {
                // A missing connection shows its own message; any other error is reported to App
                // Center and replaced with a generic alert.
                await DisplayAlert("", ex.Message, "Close");
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        private async Task LoadAccounts()
        {
            try
            {
                // The cache is reset to a dollar sign and zero amounts first, so an unlinked or
                // failed fetch never leaves values from an earlier load.
                CacheService.Currency = "$";
                CacheService.SavingAmount = 0;
                CacheService.AvailableAmount = 0;

                var response = await ServiceRepository.GetAccounts();

                // A successful response with at least one account counts as linked; a null or
                // empty account list shows the link-account prompt instead.
                IsLinkedAccounts = response.IsSuccess && response.Account != null && response.Account.Count > 0;

                ShowLinkAccount = !IsLinkedAccounts;

                // get transactions
                if (IsLinkedAccounts)
                {
                    var transactions = await ServiceRepository.GetTransactions();
                    if (transactions.IsSuccess && transactions.Transaction != null && transactions.Transaction.Values != null)
                    {
                        // Totals are summed over every transaction entry; the currency symbol
                        // comes from the first entry only. All three values are computed before
                        // any cache write, so an exception here leaves the reset defaults in
                        // place.
                        var availableAmount = transactions.Transaction.Sum(t => t.Value.CummulativeBalance);
                        var savingAmount = transactions.Transaction.Sum(t => t.Value.SavingPotential);
                        var currency = transactions.Transaction.FirstOrDefault().Value.Currency;

                        CacheService.Currency = PlatformService.GetCurrencySymbol(currency);
                        CacheService.SavingAmount = savingAmount;
                        CacheService.AvailableAmount = availableAmount;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are tracked but swallowed, so LoadData still goes on to load the dreams.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Rebuilds both lists from the repository, fills the summary flags and texts, and selects
        /// the Current tab.
        /// </summary>
        private async Task LoadDreams()
        {
            try
            {
                var response = await DreamRepository.GetDreams(DreamFilter.All, DreamOrder.Ascending);

                if (response.IsSuccess)
                {
                    var currentDreams = new List<DreamItemViewModel>();
                    var completedDreams = new List<DreamItemViewModel>();

                    // Running sum of costs of unfinished dreams, taken in the order the repository
                    // returns them.
                    decimal runningTotal = 0;

                    foreach (var dream in response.Dreams)
                    {
                        var item = new DreamItemViewModel();
                        item.Id = dream.Id;
                        item.Title = dream.Title;
                        item.Currency = CacheService.Currency;
                        item.Cost = dream.Cost;
                        item.Category = dream.Category;
                        item.Description = dream.Description;
                        item.TargetDate = dream.TargetDate.ToLocalTime();
                        item.Priority = dream.Priority;
                        item.IsCompleted = dream.IsComplete;
                        item.CompleteDate = dream.CompletedOn;
                        item.ParentViewModel = this;
                        item.IsLinkedAccounts = IsLinkedAccounts;

                        if (!item.IsCompleted)
                        {
                            currentDreams.Add(item);
                            // The first unfinished dream in response order is marked highest
                            // priority; no other item is marked here.
                            if (currentDreams.IndexOf(item) == 0)
                            {
                                item.IsHighestPriority = true;
                            }
                            // RealCost is the cumulative cost up to and including this dream. For
                            // costs 100, 250 and 50 the items get 100, 350 and 400.
                            item.RealCost = runningTotal + dream.Cost;
                            runningTotal += dream.Cost;
                        }
                        else
                        {
                            completedDreams.Add(item);
                        }
                        // Calculate runs after RealCost is set for unfinished items; completed
                        // items keep their default RealCost.
                        item.Calculate();
                    }
                    // Display order is by Priority for current dreams and newest completion first
                    // for completed ones, which can differ from the order the running total was
                    // built in.
                    CurrentDreams = new ObservableCollection<DreamItemViewModel>(
                    currentDreams.OrderBy(dr => dr.Priority));
                    CompletedDreams = new ObservableCollection<DreamItemViewModel>(
                    completedDreams.OrderByDescending(dr => dr.CompleteDate));
                }
                else if (CheckIfNeedToSignin(response)) return;

                // The empty flags are set before Filter, so the tab setters triggered by Filter
                // use the fresh values when deciding section visibility.
                IsNoDream = CurrentDreams.Count == 0;
                IsNoCompletedDream = CompletedDreams.Count == 0;

                UpdateTotalDream();
                UpdateCompletedDreams();

                Filter(DreamFilter.Current);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the edit screen and waits for the action it returns, then updates the lists to
        /// match. Real costs are recomputed both before and after the list changes, so items
        /// reflect the new order and costs either way.
        /// </summary>
        public async Task EditDreamItem(DreamItemViewModel item)
        {
            try
            {
                var action = await NavigationService.Navigate<EditDreamViewModel, DreamItemViewModel, Action>(item);
                UpdateRealCost();
                if (action == Action.Edit)
                {
                    // Only the highest-priority item is recalculated after an edit; the others
                    // were already recalculated by UpdateRealCost.
                    if (item.IsHighestPriority)
                    {
                        item.Calculate();
                    }
                }
                else if (action == Action.Delete)
                {
                    CurrentDreams.Remove(item);
                    IsNoDream = CurrentDreams.Count == 0;
                    // After removing the top item, the new first dream becomes highest priority;
                    // an emptied list skips this.
                    if (!IsNoDream)
                    {
                        CurrentDreams[0].IsHighestPriority = true;
                    }
                }
                else if (action == Action.Complete)
                {
                    // Marked complete and recalculated before being moved, so it arrives in the
                    // completed list in its finished state.
                    item.Complete();

                    item.Calculate();

                    CurrentDreams.Remove(item);
                    IsNoDream = CurrentDreams.Count == 0;
                    if (!IsNoDream)
                    {
                        CurrentDreams[0].IsHighestPriority = true;
                    }

                    // Inserted at the front to match the newest-first order used when the
                    // completed list was built.
                    CompletedDreams.Insert(0, item);

                    IsNoCompletedDream = CompletedDreams.Count == 0;

                    UpdateCompletedDreams();
                }
                UpdateRealCost();
                UpdateTotalDream();
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert("", ex.Message, "Close");
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Sets the total cost text and the date by which all current dreams can be afforded.
        /// Without linked accounts the text is Link account; if the cost is covered by the
        /// available amount, the first dream's available-by date is used; otherwise a shortfall is
        /// projected from the saving amount.
        /// </summary>
        public void UpdateTotalDream()
        {
            var totalCost = CurrentDreams.Sum(i => i.Cost) ;

            TotalDreamCostText = CacheService.Currency + totalCost.ToShortString();
            if (IsLinkedAccounts)
            {
                // Example: total 500 with 800 available takes the first current dream's
                // AvailableByDate. Total 1000 with 400 available and saving 200 goes to the branch
                // below with a shortfall of 600 over a saving of 200.
                if (totalCost < CacheService.AvailableAmount.ToDecimal())
                {
                    var dream = CurrentDreams.FirstOrDefault();
                    if (dream != null)
                    {
                        var availableBy = dream.AvailableByDate;
                        availableBy = availableBy.ToLocalTime();
                        TotalAvailableByText = availableBy.ToString("MMM dd yyyy");
                    }
                    else
                    {
                        TotalAvailableByText = "No Potential";
                    }
                }
                else if (CacheService.SavingAmount > 0)
                {
                    // The period and date come from HelperClasses, anchored on the stored last
                    // credit date and income recurrence. DateTime.Parse and Enum.Parse throw if
                    // those settings cannot be parsed, and the exception goes back to the caller.
                    int period = HelperClasses.GetPeriod(totalCost - CacheService.AvailableAmount.ToDecimal(),
                        CacheService.SavingAmount.ToDecimal());
                    DateTime availableBy = HelperClasses.GetAvailableDate(System.DateTime.Parse(AppSettings.LastCreditDate),
                                (IncomeRecurrance) Enum.Parse(typeof(IncomeRecurrance), AppSettings.IncomeRecurrance), period);
                    availableBy = availableBy.ToLocalTime();

                    TotalAvailableByText = availableBy.ToString("MMM dd yyyy");
                }
                else
                {
                    TotalAvailableByText = "No Potential";
                }
            }
            else
            {
                TotalAvailableByText = "Link account";
            }
        }

        /// <summary>
        /// Completed count and total cost shown on the Completed tab; the saved total is the sum of
        /// the completed dreams' costs.
        /// </summary>
        public void UpdateCompletedDreams()
        {
            NumberOfCompletedDreamsText = CompletedDreams.Count.ToString();

            var savedMoney = CompletedDreams.Sum(i => i.Cost);


            SavedMoneyText = CacheService.Currency + savedMoney.ToShortString();
        }

        /// <summary>
        /// Sends a request to move the dream at oldIndex to the priority of the dream at newIndex.
        /// Both indexes are read before the try, so an out-of-range index throws to the caller
        /// before loading is shown or the callback runs.
        /// </summary>
        public async Task UpdatePriority(int oldIndex, int newIndex, Action<bool> callBack)
        {
            var oldItem = CurrentDreams[oldIndex];
            var newItem = CurrentDreams[newIndex];

            ShowLoading();

            var isSuccess = false;
            try
            {
                var response = await DreamRepository.ChangeDreamPriority(new ChangeDreamPriorityCommand
                {
                    Dream = new DreamPriorityModel
                    {
                        Id = oldItem.Id,
                        NewPriority = newItem.Priority,
                        OldPriority = oldItem.Priority
                    }
                });
                // isSuccess stays false on either exception, so the callback below reports
                // failure.
                isSuccess = response.IsSuccess;
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert("", ex.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }

            HideLoading();

            if (isSuccess)
            {
                // LoadData is not awaited, so UpdateRealCost works on the current list while the
                // reload runs and later replaces both collections.
                LoadData();
                UpdateRealCost();
            }

            // The callback receives the request result, so the view can undo the drag when the
            // request fails or cannot be sent.
            callBack?.Invoke(isSuccess);
        }

        /// <summary>
        /// Recomputes each current dream's cumulative RealCost in display order and recalculates
        /// it. For costs 100, 250 and 50 in that order the values are 100, 350 and 400.
        /// </summary>
        private void UpdateRealCost()
        {
            decimal runningTotal = 0;
            foreach (var dream in CurrentDreams)
            {
                dream.RealCost = runningTotal + dream.Cost;
                runningTotal += dream.Cost;
                dream.Calculate();
            }
        }

        /// <summary>
        /// Shown when no accounts are linked; set from LoadAccounts.
        /// </summary>
        private bool mShowLinkAccount;
        public bool ShowLinkAccount
        {
            get { return mShowLinkAccount; }
            set { SetProperty(ref mShowLinkAccount, value); }
        }


        private Color mCurrentColor;
        public Color CurrentColor
        {
            get { return mCurrentColor; }
            set
            {
                SetProperty(ref mCurrentColor, value);
            }
        }

        /// <summary>
        /// Starts in the unselected grey; Filter sets all four tab colours each time a tab is
        /// chosen.
        /// </summary>
        private Color mCurrentTextColor = Color.FromHex("#98A4B4");
        public Color CurrentTextColor
        {
            get { return mCurrentTextColor; }
            set
            {
                SetProperty(ref mCurrentTextColor, value);
            }
        }
        private Color mCompletedColor;
        public Color CompletedColor
        {
            get { return mCompletedColor; }
            set
            {
                SetProperty(ref mCompletedColor, value);
            }
        }

        private Color mCompletedTextColor = Color.FromHex("#98A4B4");
        public Color CompletedTextColor
        {
            get { return mCompletedTextColor; }
            set
            {
                SetProperty(ref mCompletedTextColor, value);
            }
        }

        /// <summary>
        /// Starts empty, so the counts and sums used before the first load see zero items rather
        /// than null.
        /// </summary>
        private ObservableCollection<DreamItemViewModel> mCurrentDreams
            = new ObservableCollection<DreamItemViewModel>();
        public ObservableCollection<DreamItemViewModel> CurrentDreams
        {
            get { return mCurrentDreams; }
            set
            {
                SetProperty(ref mCurrentDreams, value);
            }
        }

        private ObservableCollection<DreamItemViewModel> mCompletedDreams
            = new ObservableCollection<DreamItemViewModel>();
        public ObservableCollection<DreamItemViewModel> CompletedDreams
        {
            get { return mCompletedDreams; }
            set
            {
                SetProperty(ref mCompletedDreams, value);
            }
        }

        private bool mIsNoDream = false;
        /// <summary>
        /// Changing this also recomputes IsShowTotalSection, which needs the Current tab to be
        /// shown and at least one current dream.
        /// </summary>
        public bool IsNoDream
        {
            get { return mIsNoDream; }
            set
            {
                SetProperty(ref mIsNoDream, value);
                IsShowTotalSection = IsShowCurrentTab && !IsNoDream;
            }
        }

        private bool mIsNoCompletedDream = false;
        public bool IsNoCompletedDream
        {
            get { return mIsNoCompletedDream; }
            set
            {
                SetProperty(ref mIsNoCompletedDream, value);
                IsShowTotalSection = IsShowCurrentTab && !IsNoDream;
            }
        }

        private bool mIsFirstVisit;
        public bool IsFirstVisit
        {
            get { return mIsFirstVisit; }
            set
            {
                SetProperty(ref mIsFirstVisit, value);
            }
        }

        /// <summary>
        /// Setting this recomputes IsShowTotalSection from the IsNoDream value held at that moment.
        /// </summary>
        private bool mIsShowCurrentTab = false;

        public bool IsShowCurrentTab
        {
            get { return mIsShowCurrentTab; }
            set
            {
                SetProperty(ref mIsShowCurrentTab, value);
                IsShowTotalSection = IsShowCurrentTab && !IsNoDream;
            }
        }

        private bool mIsShowCompletedTab = false;

        /// <summary>
        /// Also recomputes IsShowTotalCompletedDreamSection from the new value and the current
        /// IsNoCompletedDream flag.
        /// </summary>
        public bool IsShowCompletedTab
        {
            get { return mIsShowCompletedTab; }
            set
            {
                SetProperty(ref mIsShowCompletedTab, value);
                IsShowTotalCompletedDreamSection = value && !IsNoCompletedDream;
            }
        }

        private bool mIsShowTotalSection;

        public bool IsShowTotalSection
        {
            get { return mIsShowTotalSection; }
            set
            {
                SetProperty(ref mIsShowTotalSection, value);
            }
        }

        private bool mIsShowTotalCompletedDreamSection;

        public bool IsShowTotalCompletedDreamSection
        {
            get { return mIsShowTotalCompletedDreamSection; }
            set
            {
                SetProperty(ref mIsShowTotalCompletedDreamSection, value);
            }
        }

        private string mTotalDreamCostText;
        public string TotalDreamCostText
        {
            get { return mTotalDreamCostText; }
            set
            {
                SetProperty(ref mTotalDreamCostText, value);
            }
        }


        private string mTotalAvailableByText;
        public string TotalAvailableByText
        {
            get { return mTotalAvailableByText; }
            set
            {
                SetProperty(ref mTotalAvailableByText, value);
            }
        }


        private string mNumberOfCompletedDreamsText;
        public string NumberOfCompletedDreamsText
        {
            get { return mNumberOfCompletedDreamsText; }
            set
            {
                SetProperty(ref mNumberOfCompletedDreamsText, value);
            }
        }


        private string mSavedMoneyText;
        public string SavedMoneyText
        {
            get { return mSavedMoneyText; }
            set
            {
                SetProperty(ref mSavedMoneyText, value);
            }
        }

        /// <summary>
        /// Each read of the property builds a new command object around the same handler.
        /// </summary>
        public IMvxAsyncCommand ChangeFinanceFilterCommand
        {
            get
            {
                return new MvxAsyncCommand(ChangeFinanceFilter);
            }
        }

        /// <summary>
        /// The data is reloaded only when the filter screen returns true.
        /// </summary>
        private async Task ChangeFinanceFilter()
        {
            if (await NavigationService.Navigate<FinanceFilterViewModel, bool>())
            {
                LoadData();
            }
        }

        public IMvxAsyncCommand AddNewDreamCommand
        {
            get
            {
                return new MvxAsyncCommand(AddNewDream);
            }
        }

        /// <summary>
        /// On Android the add screen is pushed onto the stack; other platforms use the base class's
        /// ClearStackAndNavigateToPage.
        /// </summary>
        private async Task AddNewDream()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await NavigationService.Navigate<AddNewDreamViewModel>();
            }
            else
            {
                await ClearStackAndNavigateToPage<AddNewDreamViewModel>();
            }
        }

        public IMvxCommand FilterCommand
        {
            get
            {
                return new MvxCommand<DreamFilter>(Filter);
            }
        }

        /// <summary>
        /// Any filter other than Current selects the Completed tab. The highlight colours of the
        /// two tabs are swapped, then the visibility flags are set, Current first.
        /// </summary>
        private void Filter(DreamFilter filter)
        {
            if (filter == DreamFilter.Current)
            {
                CurrentColor = Color.FromHex("#29ABDF");
                CurrentTextColor = Color.FromHex("#FFFFFF");
                CompletedColor = Color.FromHex("#FFFFFF");
                CompletedTextColor = Color.FromHex("#98A4B4");
                IsShowCurrentTab = true;
                IsShowCompletedTab = false;
            }
            else
            {
                CompletedColor = Color.FromHex("#29ABDF");
                CompletedTextColor = Color.FromHex("#FFFFFF");
                CurrentColor = Color.FromHex("#FFFFFF");
                CurrentTextColor = Color.FromHex("#98A4B4");
                IsShowCurrentTab = false;
                IsShowCompletedTab = true;
            }
        }

        public IMvxAsyncCommand GoToLinkAccountCommand
        {
            get { return new MvxAsyncCommand(GoToLinkAccount); }
        }

        /// <summary>
        /// Chooses the navigation style by platform, the same way AddNewDream does.
        /// </summary>
        public async Task GoToLinkAccount()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await NavigationService.Navigate<LinkedAccountsViewModel>();
            }
            else
            {
                await ClearStackAndNavigateToPage<LinkedAccountsViewModel>();
            }
        }
    }
}
