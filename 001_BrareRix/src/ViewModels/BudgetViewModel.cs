/*
 * Loads the user's budgets from the budget repository and turns each one into a list item for the
 * budget screen. It also sets flags for the empty state and for whether another budget may be
 * added. LoadData runs on Initialize, after the finance filter reports a change, and whenever a
 * "BudgetViewModel" message with a string sender arrives. That subscription lasts until
 * ViewDestroy. Adding a budget either opens the create page or, once the limit is reached, offers
 * the subscription page. Opening an existing item reuses the same create page in edit mode.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using BrareRix.CommandResults.Budget;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data;
using BrareRix.ViewModels.Data.Items;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using BrareRix.Services;
using Microsoft.AppCenter.Crashes;
using static BrareRix.Helper.AppManager;

namespace BrareRix.ViewModels
{
    public class BudgetViewModel : BaseViewModel
    {
        private readonly IBudgetRepository BudgetRepository;
        /// <summary>
        /// Supplies the currency shown on every budget item built in LoadData.
        /// </summary>
        private readonly ICacheService CacheService;
        /// <summary>
        /// Filled only when the app's main page is a navigation page currently showing
        /// DashBoardPage; otherwise it stays null.
        /// </summary>
        public DashBoardViewModel DashBoardViewModel { get; set; }

        ObservableCollection<BudgetItemViewModel> mBudgets = new ObservableCollection<BudgetItemViewModel>();
        public ObservableCollection<BudgetItemViewModel> Budgets
        {
            get => mBudgets;
            set => SetProperty(ref mBudgets, value);
        }

        private bool mCanAddBudgets;
        /// <summary>
        /// Recomputed by LoadData from the loaded budgets; AddNewBudget reads it to choose between
        /// the create page and the purchase prompt.
        /// </summary>
        public bool CanAddBudgets
        {
            get => mCanAddBudgets;
            set => SetProperty(ref mCanAddBudgets, value);
        }

        private bool mIsNoBudget;
        public bool IsNoBudget
        {
            get => mIsNoBudget;
            set => SetProperty(ref mIsNoBudget, value);
        }

        public BudgetViewModel(
            IMvxNavigationService navigationService,
            IDialogService dialogService,
            IBudgetRepository budgetRepository,
            ICacheService cacheService) : base(navigationService, dialogService)
        {
            BudgetRepository = budgetRepository;
            CacheService = cacheService;
            // The subscriber key is the string "BudgetViewModel", so ViewDestroy must pass that
            // same key to remove this handler. Until then, every matching message reloads the
            // list.
            Xamarin.Forms.MessagingCenter.Subscribe<string>("BudgetViewModel", nameof(BudgetViewModel), async (sender) =>
            {
                LoadData();
            });
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            if (Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.NavigationPage navPage && navPage.CurrentPage is DashBoardPage dashBoardPage)
            {
                DashBoardViewModel = dashBoardPage.ViewModel;
            }
            // LoadData is async void and is not awaited, so Initialize finishes while the budgets
            // are still loading.
            LoadData();
            return base.Initialize();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            // Uses the same subscriber key and message name as the constructor, which is what
            // removes the reload handler.
            Xamarin.Forms.MessagingCenter.Unsubscribe<string>("BudgetViewModel", nameof(BudgetViewModel));
        }

        public IMvxAsyncCommand AddNewBudgetCommand
        {
            get
            {
                return new MvxAsyncCommand(AddNewBudget);
            }
        }

        async Task AddNewBudget()
        {
            // When CanAddBudgets is false, the user gets an alert with the configured maximum;
            // choosing "Purchase" opens the subscription page and "Later" does nothing.
            if (CanAddBudgets)
            {
				AppManager.Instance.TrackEvent("Add budget");
                await NavigationService.Navigate<CreateBudgetViewModel, BudgetVm>(new BudgetVm());
            }
            else
            {
                if (await DisplayAlert(App.AppName, $"You've reached the limit of {AppSettings.MaxBudgets} budgets, purchase a subscription to add more budgets", "Purchase", "Later"))
                {
                    await GoToSubscriptionPage();
                }
            }
        }

        public IMvxAsyncCommand ChangeFinanceFilterCommand
        {
            get
            {
                return new MvxAsyncCommand(ChangeFinanceFilter);
            }
        }

        async Task ChangeFinanceFilter()
        {
            // The filter page returns a bool, and the list is reloaded only when that result is
            // true.
            if (await NavigationService.Navigate<FinanceFilterViewModel, bool>())
            {
                LoadData();
            }
        }

        public async Task GotoDetail(BudgetItemViewModel budgetItemViewModel)
        {
            // Sets the action to Edit before navigating so that CreateBudgetViewModel receives the
            // existing budget marked for editing.
            budgetItemViewModel.BudgetVm.Action = ModelAction.Edit;
            await NavigationService.Navigate<CreateBudgetViewModel, BudgetVm>(budgetItemViewModel.BudgetVm);
        }

        public async void LoadData()
        {
            try
            {
                ShowLoading();

                var response = await BudgetRepository.GetBudgets();
                if (response.IsSuccess)
                {
                    if (response.Budgets != null)
                    {
                        // Newest ids come first: budgets with ids 3, 7, 5 are listed as 7, 5, 3.
                        // The duration label from the server has "Forthnightly" replaced by
                        // "Fortnightly" and is then parsed into IncomeRecurrance ignoring case;
                        // ToDays on the result gives the number shown before " days". A label that
                        // matches no member makes Enum.Parse throw, which lands in the generic
                        // catch.
                        Budgets = new ObservableCollection<BudgetItemViewModel>(response.Budgets.OrderByDescending(bg => bg.Id).Select(b => new BudgetItemViewModel
                        {
                            Id = b.Id,
                            Name = b.Name,
                            ThresholdValue = b.Statistics.ThresholdValue,
                            CurrentValue = b.Statistics.CurrentValue,
                            Currency = CacheService.Currency,
                            StartDate = b.Statistics.StartDate.ToLocalTime(),
                            ParentViewModel = this,
                            Percent = b.Statistics.Consumption,
                            DurationText = $"{((IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), b.Statistics.DurationLabel.Replace("Forthnightly", "Fortnightly"), true)).ToDays()} days",
                            BudgetVm = b
                        }));

                        Budgets = new ObservableCollection<BudgetItemViewModel>(Budgets);
                        IsNoBudget = Budgets.Count == 0;
                        CanAddBudgets = AppManager.Instance.CanAddBudgets(response.Budgets);
                    }
                    else
                    {
                        // A successful response with no budget list shows the empty state and
                        // always allows adding a budget.
                        Budgets = new ObservableCollection<BudgetItemViewModel>();
                        IsNoBudget = Budgets.Count == 0;
                        CanAddBudgets = true;
                    }

                }
                else
                {
                    // An unsuccessful response leaves the current list and flags untouched, and
                    // the finally block still hides the loading indicator.
                    return;
                }
            }
            catch (NoInternetException e)
            {
                // A missing connection shows the exception's own message. Other failures are
                // reported through App Center Crashes and shown as a generic alert.
                await DisplayAlert("", e.Message, "Close");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        async Task GoToSubscriptionPage()
        {
            // Android pushes the subscription page; every other platform goes through
            // ClearStackAndNavigateToPage instead.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                await NavigationService.Navigate<AvailableSubscriptionsViewModel>();
            }
            else
            {
                await this.ClearStackAndNavigateToPage<AvailableSubscriptionsViewModel>();
            }
        }
    }
}
