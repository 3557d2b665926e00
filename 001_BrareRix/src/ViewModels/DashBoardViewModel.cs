/*
 * Drives the dashboard shell and its side menu. On first appearance it navigates to the menu and
 * then the summary view models, and on every appearance it starts a subscription sync, a
 * finance-filter sync, a store-version check and an analytics event. Most menu commands follow the
 * same steps: hide the menu through View, wait DELAY_MENU_TIME, skip navigation when View reports
 * the target as the current detail, then push on Android or clear the stack on other platforms.
 * View must be assigned before those commands run, because only HideMenu is null-checked and
 * CurrentDetailViewModel is called directly on it.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
	public class DashBoardViewModel : BaseViewModel
	{
		/// <summary>
		/// Guards the one-time menu and summary navigation. It is set right after that navigation
		/// task is started, not after it finishes, so any later ViewAppeared call skips the block.
		/// </summary>
		private bool IsFirstLoad = false;

		/// <summary>
		/// Milliseconds each menu command waits between HideMenu and its current-detail check and
		/// navigation.
		/// </summary>
		private const int DELAY_MENU_TIME = 200;
		/// <summary>
		/// Assigned from outside this class. Commands call HideMenu and ShowMenu with a null check,
		/// but they read CurrentDetailViewModel without one.
		/// </summary>
		public IDashboardView View { get; set; }

		private readonly ICacheService CacheService;
		private readonly IProfileRepository ProfileRepository;
		private readonly IPlatformService PlatformService;
		private readonly ISubscriptionRepository SubscriptionRepository;
		private readonly IUserPreferencesRepository PreferencesRepository;
		private readonly IInfrastructureRepository InfrastructureRepository;

		public DashBoardViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IProfileRepository profileRepository,
			ICacheService cacheService, IPlatformService platformService, ISubscriptionRepository subscriptionRepository,
			IUserPreferencesRepository preferencesRepository, IInfrastructureRepository infrastructureRepository)
			: base(navigationService, dialogService)
		{
			ProfileRepository = profileRepository;
			CacheService = cacheService;
			PlatformService = platformService;
			SubscriptionRepository = subscriptionRepository;
			PreferencesRepository = preferencesRepository;
			InfrastructureRepository = infrastructureRepository;
		}

		public override void Prepare()
		{
			base.Prepare();
		}

		public override Task Initialize()
		{
			return base.Initialize();
		}

		public override void ViewAppeared()
		{
			if (!IsFirstLoad)
			{
				// MvxNotifyTask.Create runs the lambda without ViewAppeared waiting on it. Inside
				// the lambda, the second await starts only after the first finishes, so Menu is
				// always navigated before Summary.
				MvxNotifyTask.Create(async () =>
				{
					await NavigationService.Navigate<MenuViewModel>();
					await NavigationService.Navigate<SummaryViewModel>();
				});
				IsFirstLoad = true;
			}

			// Both sync methods are async void, and the version command's task is not awaited. All
			// three therefore run side by side, and each sync shows and hides loading on its own.
			SyncCurrentSubscription();
			SyncFinancialFilter();
			GetCurrentVersionCommand.ExecuteAsync();
			AppManager.Instance.TrackEvent("Navigate to Dashboard");
		}

		private async Task LoadData()
		{
			try
			{
				ShowLoading();
				UserResponse responseResult = await ProfileRepository.GetCurrentProfile();
				if (!responseResult.IsSuccess)
				{
					if (CheckIfNeedToSignin(responseResult)) return;
					await DisplayErrors(responseResult.Errors);
					return;
				}

				CacheService.UserInfo = new UserInfo { Email = responseResult.Profile.Email, Phone = responseResult.Profile.Phone, AvailableBalance = responseResult.Profile.AvailableBalance };
			}
			catch (NoInternetException ex)
			{
				await DisplayAlert("", ex.Message, "Close");
				return;
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				await DisplayAlert("", "Could not process your request at the moment", "Close");
				return;
			}
			finally
			{
				HideLoading();
			}
		}

		/// <summary>
		/// Because it is async void, callers cannot await it. Its exceptions stay inside:
		/// NoInternetException shows its own message, and any other exception is sent to App Center
		/// Crashes and followed by a generic alert. The finally block hides loading on every path.
		/// </summary>
		private async void SyncCurrentSubscription()
		{
			try
			{
				ShowLoading();
				await AppManager.Instance.SyncSubscription();
			}
			catch (NoInternetException ex)
			{
				await DisplayAlert("", ex.Message, "Close");
				return;
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				await DisplayAlert("", "Could not process your request at the moment", "Close");
				return;
			}
			finally
			{
				HideLoading();
			}
		}

		/// <summary>
		/// Uses the same error and loading pattern as SyncCurrentSubscription, applied to the
		/// finance filter. Besides ViewAppeared, Settings also calls it before navigating.
		/// </summary>
		private async void SyncFinancialFilter()
		{
			try
			{
				ShowLoading();
				await AppManager.Instance.SyncFinanceFilter();
			}
			catch (NoInternetException ex)
			{
				await DisplayAlert("", ex.Message, "Close");
				return;
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				await DisplayAlert("", "Could not process your request at the moment", "Close");
				return;
			}
			finally
			{
				HideLoading();
			}
		}

		/// <summary>
		/// Every read of this getter, like the other command getters, builds a new MvxAsyncCommand,
		/// so two reads never share one command instance.
		/// </summary>
		public IMvxAsyncCommand AddNewDreamCommand
		{
			get
			{
				return new MvxAsyncCommand(AddNewDream);
			}
		}
		private async Task AddNewDream()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			// The view's current detail name is compared with the target's nameof. When they are
			// equal the target is already shown and nothing is navigated; for example, choosing
			// Add New Dream while AddNewDreamViewModel is current only closes the menu.
			if (!View.CurrentDetailViewModel().Equals(nameof(AddNewDreamViewModel)))
			{
				// On Android the target is pushed onto the existing stack. On every other platform
				// ClearStackAndNavigateToPage is used instead.
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<AddNewDreamViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<AddNewDreamViewModel>();
				}
			}
		}

		public IMvxAsyncCommand GoToDreamDashboardCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToDreamDashboard);
			}
		}
		private async Task GoToDreamDashboard()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(DreamDashboardViewModel)))
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<DreamDashboardViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<DreamDashboardViewModel>();
				}
			}
		}

		public IMvxAsyncCommand GoToSpendingVisualisationCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToSpendingVisualisation);
			}
		}
		private async Task GoToSpendingVisualisation()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(ExpenseVisualisationViewModel)))
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<ExpenseVisualisationViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<ExpenseVisualisationViewModel>();
				}
			}
		}

		public IMvxAsyncCommand GoToCashflowByCategoryCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToCashflowByCategory);
			}
		}
		private async Task GoToCashflowByCategory()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(CashflowByCategoryViewModel)))
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<CashflowByCategoryViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<CashflowByCategoryViewModel>();
				}
			}
		}

		public IMvxAsyncCommand GoToFinancialManagementCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToFinancialManagement);
			}
		}
		private async Task GoToFinancialManagement()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(FinancialViewModel)))
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<FinancialViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<FinancialViewModel>();
				}
			}
		}

		public IMvxAsyncCommand GoToFinancialFilterCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToFinancialFilter);
			}
		}
		private async Task GoToFinancialFilter()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(FinanceFilterViewModel)))
			{
				// This command has no platform branch. It awaits a bool result from the filter
				// screen, and only a true result sends the "Refresh" message, with the string
				// "SummaryViewModel" as its sender.
				if (await NavigationService.Navigate<FinanceFilterViewModel, bool>())
				{
					MessagingCenter.Instance.Send(nameof(SummaryViewModel), "Refresh");
				}
			}
		}

		public IMvxAsyncCommand SettingsCommand
		{
			get
			{
				return new MvxAsyncCommand(Settings);
			}
		}
		private async Task Settings()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(SettingsViewModel)))
			{
				// Starts a finance-filter sync without awaiting it, so the sync runs alongside the
				// navigation.
				SyncFinancialFilter();
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<SettingsViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<SettingsViewModel>();
				}
			}
		}

		public IMvxAsyncCommand GoToAvailableSubscriptionsCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToAvailableSubscriptions);
			}
		}
		private async Task GoToAvailableSubscriptions()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(AvailableSubscriptionsViewModel)))
			{
				// Starts a subscription sync without awaiting it before opening the subscriptions
				// screen.
				SyncCurrentSubscription();
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<AvailableSubscriptionsViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<AvailableSubscriptionsViewModel>();
				}
			}
		}

		public IMvxAsyncCommand LinkAccountsCommand
		{
			get
			{
				return new MvxAsyncCommand(LinkAccounts);
			}
		}
		private async Task LinkAccounts()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(LinkedAccountsViewModel)))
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

		public IMvxAsyncCommand GoToSummaryCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToSummary);
			}
		}
		private async Task GoToSummary()
		{
			View?.HideMenu();
			await Task.Delay(DELAY_MENU_TIME);

			if (!View.CurrentDetailViewModel().Equals(nameof(SummaryViewModel)))
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					await NavigationService.Navigate<SummaryViewModel>();
				}
				else
				{
					await ClearStackAndNavigateToPage<SummaryViewModel>();
				}
			}
		}

		public IMvxCommand FeedbackCommand
		{
			get
			{
				return new MvxCommand(Feedback);
			}
		}
		/// <summary>
		/// Unlike the other menu commands, this runs synchronously, with no delay and no
		/// current-detail check, and opens the screen through ShowViewModel.
		/// </summary>
		private void Feedback()
		{
			View?.HideMenu();
			ShowViewModel<FeedbackViewModel>();
		}

		public IMvxAsyncCommand RateUsCommand
		{
			get
			{
				return new MvxAsyncCommand(RateUs);
			}
		}
		private async Task RateUs()
		{
			View?.HideMenu();
			// The store name depends on the platform: iOS gets "AppStore" and every other platform
			// gets "PlayStore".
			var message = $"Enjoying Reality! Help us spread the word on {(Device.RuntimePlatform == Device.iOS ? "AppStore" : "PlayStore")}";
			var response = await ShowMultipleSelection(message, new[] { "Rate us", "May be later" });
			// Only the exact "Rate us" text tracks the event and opens the store. "May be later"
			// or any other response does nothing.
			if (response == "Rate us")
			{
				AppManager.Instance.TrackEvent("Feedback");
				PlatformService.GotoStore();
			}
		}

		public IMvxAsyncCommand GoToBudgetCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToBudget);
			}
		}
		/// <summary>
		/// Skips both the delay and the current-detail check, so it navigates even when the budget
		/// screen is already shown.
		/// </summary>
		private async Task GoToBudget()
		{
			View?.HideMenu();

			if (Device.RuntimePlatform == Device.Android)
			{
				await NavigationService.Navigate<BudgetViewModel>();
			}
			else
			{
				await ClearStackAndNavigateToPage<BudgetViewModel>();
			}
		}

		public IMvxAsyncCommand GetCurrentVersionCommand
		{
			get
			{
				return new MvxAsyncCommand(GetCurrentVersion);
			}
		}
		/// <summary>
		/// Runs on every ViewAppeared through GetCurrentVersionCommand. It hides the menu first and
		/// then compares the store version with AppConstants.AppVersion.
		/// </summary>
		private async Task GetCurrentVersion()
		{
			try
			{
				View?.HideMenu();

				// Both versions are split into a Key/Value pair. CompareTo returning 1 means the
				// store part is greater. Key is checked first, and Value is checked only when the
				// Keys are equal.
				var storeVersion = (await AppManager.Instance.GetLatestAppVersion()).SplitVersionNumber();
				var currentVersion = AppConstants.AppVersion.SplitVersionNumber();

				// When the Keys are equal and the Values are equal, or when the store Key is
				// lower, neither branch matches and no prompt appears.
				if (storeVersion.Key.CompareTo(currentVersion.Key) == 1)
				{
					var response = await DisplayAlert("Update for an improved experience",
					"Hello there! \n\nWe've improved the experience and included a bunch of new features, update now to get your hands on them.",
					"Update Now", "Close");
					// Only a true result from the alert, the "Update Now" choice, opens the
					// platform store.
					if (response)
					{
						PlatformService.GotoStore();
					}
				}
				else if (storeVersion.Key.CompareTo(currentVersion.Key) == 0 && storeVersion.Value.CompareTo(currentVersion.Value) == 1)
				{

					var response = await DisplayAlert("Update for an improved experience",
						"Hello there! \n\nWe've improved the experience and included a bunch of new features, update now to get your hands on them.",
																"Update Now", "Close");
					if (response)
					{
						PlatformService.GotoStore();
					}
				}
			}
			catch (Exception ex)
			{
				// A failure while fetching or splitting versions shows the exception message under
				// the app name. Unlike the sync methods, this path does not report to Crashes.
				await DisplayAlert(App.AppName, ex.Message, "Close");
			}
		}

		public IMvxCommand LogoutCommand
		{
			get
			{
				return new MvxCommand(Signout);
			}
		}
		/// <summary>
		/// The Logout analytics event is tracked before the base Logout runs.
		/// </summary>
		private void Signout()
		{
			AppManager.Instance.TrackEvent("Logout");
			Logout();
		}

		public IMvxCommand ShowMenuCommand
		{
			get
			{
				return new MvxCommand(ShowMenu);
			}
		}
		private void ShowMenu()
		{
			View?.ShowMenu();
		}
	}
}
