/*
 * Drives a side menu that mostly forwards its commands to the dashboard's view model instead of
 * navigating by itself. Initialize finds the dashboard page on top of the app's NavigationPage and
 * keeps its view model, then starts LoadData. LoadData builds the two expandable submenus and
 * fetches the current profile, which fills the cache and the Email property. Every forwarding
 * command dereferences DashBoardViewModel, so it relies on Initialize having found that page
 * first. The two expand commands flip a flag and pass it on to the optional IMenuView.
 */
using MvvmCross.Core.ViewModels;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Data.Items;
using BrareRix.ViewModels.Base;
using MvvmCross.Core.Navigation;

namespace BrareRix.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only by Initialize. It stays null when the main page is not a NavigationPage whose
        /// current page is a DashBoardPage, and then every forwarding command below throws when
        /// run.
        /// </summary>
        public DashBoardViewModel DashBoardViewModel { get; set; }
        /// <summary>
        /// Optional view hook. The expand commands call it with null-propagation, so if it is
        /// missing only the visual update is skipped.
        /// </summary>
        public IMenuView View { get; set; }
        private readonly ICacheService CacheService;
        private readonly IProfileRepository ProfileRepository;
        private readonly ISubscriptionRepository SubscriptionRepository;
        private readonly IPlatformService PlatformService;
        private string mEmail;
        public string Email { get { return mEmail; } set { SetProperty(ref mEmail, value); } }
        /// <summary>
        /// Built once when the object is constructed, from AppConstants.AppVersion.
        /// </summary>
        private string mVersionText = $"Version {AppConstants.AppVersion}";
        private bool mIsShowVisualizeMenu;
        private bool mIsShowTalkToUsMenu;
        private ObservableCollection<MenuItemViewModel> mVisualizeMenus = new ObservableCollection<MenuItemViewModel>();
        private ObservableCollection<MenuItemViewModel> mTalkToUsMenus = new ObservableCollection<MenuItemViewModel>();
        /// <summary>
        /// Dependencies come from the MvvmCross container. LoadData reads the profile repository
        /// and writes to the cache service.
        /// </summary>
        public MenuViewModel(IMvxNavigationService navigationService, IDialogService dialogService,
        IProfileRepository profileRepository, ICacheService cacheService, IPlatformService platformService, ISubscriptionRepository subscriptionRepository) : base(navigationService, dialogService)
        {
            ProfileRepository = profileRepository;
            CacheService = cacheService;
            PlatformService = platformService;
            SubscriptionRepository = subscriptionRepository;
        }

        public override void Prepare()
        {
            base.Prepare();

        }

        public override Task Initialize()
        {
            // Only a NavigationPage whose top page is a DashBoardPage yields a dashboard view
            // model. Any other page arrangement leaves DashBoardViewModel null.
            var navPage = Application.Current.MainPage as NavigationPage;
            if (navPage != null)
            {
                var dashBoardPage = navPage.CurrentPage as DashBoardPage;
                if (dashBoardPage != null)
                {
                    DashBoardViewModel = dashBoardPage.ViewModel;
                }
            }
            // Must run after DashBoardViewModel is assigned, because BuildMenu copies it into each
            // menu item. LoadData is async void, so Initialize returns before the profile request
            // finishes, and LoadData's errors never reach this caller.
            LoadData();

            return base.Initialize();
        }

        public string VersionText { get { return mVersionText; } set { SetProperty(ref mVersionText, value); } }

        public bool IsShowVisualizeMenu { get { return mIsShowVisualizeMenu; } set { SetProperty(ref mIsShowVisualizeMenu, value); } }
        public ObservableCollection<MenuItemViewModel> VisualizeMenus { get { return mVisualizeMenus; } set { SetProperty(ref mVisualizeMenus, value); } }
        public bool IsShowTalkToUsMenu { get { return mIsShowTalkToUsMenu; } set { SetProperty(ref mIsShowTalkToUsMenu, value); } }
        public ObservableCollection<MenuItemViewModel> TalkToUsMenus { get { return mTalkToUsMenus; } set { SetProperty(ref mTalkToUsMenus, value); } }

        /// <summary>
        /// Expression-bodied, so each read of the property creates a new command instance.
        /// </summary>
        public IMvxAsyncCommand AddNewDreamCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(AddNewDream);
        private async Task AddNewDream()
        {
            // ICommand.Execute returns void, so the dashboard's command is started but not
            // awaited. This task completes immediately.
            DashBoardViewModel.AddNewDreamCommand.Execute(null);
        }

        public IMvxAsyncCommand GoToDreamDashboardCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(GoToDreamDashboard);
        private async Task GoToDreamDashboard()
        {
            DashBoardViewModel.GoToDreamDashboardCommand.Execute(null);
        }
        
        public IMvxAsyncCommand GoToSpendingVisualisationCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(GoToSpendingVisualisation);
        private async Task GoToSpendingVisualisation()
        {
            DashBoardViewModel.GoToSpendingVisualisationCommand.Execute(null);
        }

        public IMvxAsyncCommand GoToCashflowByCategoryCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(GoToCashflowByCategory);
        private async Task GoToCashflowByCategory()
        {
            DashBoardViewModel.GoToCashflowByCategoryCommand.Execute(null);
        }
                
        public IMvxAsyncCommand ExpandVisualizeMenuCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(ExpandVisualizeMenu);
        private async Task ExpandVisualizeMenu()
        {
            // Toggles the flag, so repeated taps alternate: false becomes true and the view is
            // told to show the submenu, and the next tap hides it again.
            IsShowVisualizeMenu = !IsShowVisualizeMenu;
            View?.ShowVisualizeMenu(IsShowVisualizeMenu);
        }
        public IMvxAsyncCommand ExpandTalkToUsMenuCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(ExpandTalkToUsMenu);
        private async Task ExpandTalkToUsMenu()
        {
            IsShowTalkToUsMenu = !IsShowTalkToUsMenu;
            View?.ShowTalkToUsMenu(IsShowTalkToUsMenu);
        }

        public IMvxAsyncCommand GoToFinancialManagementCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(GoToFinancialManagement);
        private async Task GoToFinancialManagement()
        {
            DashBoardViewModel.GoToFinancialManagementCommand.Execute(null);
        }

        public IMvxAsyncCommand GoToFinancialFilterCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(GoToFinancialFilter);
        private async Task GoToFinancialFilter()
        {
            DashBoardViewModel.GoToFinancialFilterCommand.Execute(null);
        }

        public IMvxAsyncCommand SettingsCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(Settings);
        private async Task Settings()
        {
            DashBoardViewModel.SettingsCommand.Execute(null);
        }

        public IMvxAsyncCommand LinkAccountsCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(LinkAccounts);
        private async Task LinkAccounts()
        {
            DashBoardViewModel.LinkAccountsCommand.Execute(null);
        }

        public IMvxAsyncCommand GoToSummaryCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(GoToSummary);
        private async Task GoToSummary()
        {
            DashBoardViewModel.GoToSummaryCommand.Execute(null);
        }

        public IMvxAsyncCommand FeedbackCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(Feedback);
        private async Task Feedback()
        {
            // Called with no parameter, unlike the other forwards, which pass null.
            DashBoardViewModel.FeedbackCommand.Execute();

        }

        public IMvxAsyncCommand RateUsCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(RateUs);
        private async Task RateUs()
        {
            DashBoardViewModel.RateUsCommand.Execute(null);
        }

        /// <summary>
        /// Synchronous command that hands off to the Logout inherited from BaseViewModel.
        /// </summary>
        public IMvxCommand LogoutCommand => new MvvmCross.Core.ViewModels.MvxCommand(Signout);
        private void Signout()
        {
            Logout();
        }

        public IMvxCommand ShowMenuCommand => new MvvmCross.Core.ViewModels.MvxCommand(ShowMenu);
        private void ShowMenu()
        {
            DashBoardViewModel.ShowMenuCommand.Execute();
        }

        public IMvxCommand GoToAvailableSubscriptionsCommand => new MvvmCross.Core.ViewModels.MvxCommand(GoToAvailableSubscriptions);
        private void GoToAvailableSubscriptions()
        {
            DashBoardViewModel.GoToAvailableSubscriptionsCommand.Execute(null);
        }

        public IMvxAsyncCommand GoToBudgetCommand => new MvvmCross.Core.ViewModels.MvxAsyncCommand(GoToBudget);
        private async Task GoToBudget()
        {
            DashBoardViewModel.GoToBudgetCommand.Execute(null);
        }

        /// <summary>
        /// async void, so nothing awaits it. Every failure is therefore caught here and turned into
        /// an alert, because an escaping exception would have no caller to receive it.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                ShowLoading();
                // Runs before the network call, so the menu entries appear while the profile is
                // still loading.
                BuildMenu();
                var userResponse = await ProfileRepository.GetCurrentProfile();
                // Hides the indicator as soon as the response arrives. The finally block hides it
                // again, which also covers the exception paths.
                HideLoading();
                // If the response is not successful, the cache and Email are left unchanged and no
                // alert is shown.
                if (userResponse.IsSuccess)
                {
                    // Replaces the cached user info completely, keeping only email, phone and
                    // available balance from the profile.
                    CacheService.UserInfo = new UserInfo
                    {
                        Email = userResponse.Profile.Email,
                        Phone = userResponse.Profile.Phone,
                        AvailableBalance = userResponse.Profile.AvailableBalance,
                    };

                    Email = userResponse.Profile.Email;
                }
            }
            catch (NoInternetException e)
            {
                // A NoInternetException shows its own message with an empty title.
                await DisplayAlert("", e.Message, "Close");
            }
            catch (Exception e)
            {
                // Any other failure is reported to App Center Crashes, and the user then sees a
                // generic retry message.
                Crashes.TrackError(e);
                await DisplayAlert(App.AppName, "Unable to process your request, please retry", "Close");
            }
            finally
            {
                HideLoading();
            }
        }
        private void BuildMenu()
        {
            // Assigns new collections instead of clearing the old ones, so the property setters
            // raise change notifications. Each item carries the dashboard view model as its parent
            // plus the name of the view model to open.
            VisualizeMenus = new ObservableCollection<MenuItemViewModel>(new List<MenuItemViewModel>
              {
                  new MenuItemViewModel {Name = "Saving Potential", Icon = "bars.png", ParentViewModel = DashBoardViewModel, TargetViewModel = nameof(FinancialViewModel)},
                  new MenuItemViewModel {Name = "Expense Category Breakdown", Icon = "pie_chart.png", ParentViewModel = DashBoardViewModel, TargetViewModel = nameof(ExpenseVisualisationViewModel)},
                  new MenuItemViewModel {Name = "Cashflow by Expense", Icon = "bars.png", ParentViewModel = DashBoardViewModel, TargetViewModel = nameof(CashflowByCategoryViewModel)},
              });

            // These items use plain labels as their target, not view model type names.
            TalkToUsMenus = new ObservableCollection<MenuItemViewModel>(new List<MenuItemViewModel>
            {
                  new MenuItemViewModel {Name = "Feedback", Icon = "thumbsicon.png", ParentViewModel = DashBoardViewModel, TargetViewModel = "Feedback"},
                  new MenuItemViewModel {Name = "Rate/Share", Icon ="feedbackicon.png", ParentViewModel = DashBoardViewModel, TargetViewModel = "Rate/Share"},
            });
        }
    }
}
