/*
 * Backs the settings screen. Initialize takes the dashboard view model from the page currently
 * shown, when that page is the dashboard, and reads the user's email from the cache. Each time the
 * view appears it reloads the version, subscription details and supported locales, and selects the
 * stored locale. Choosing a locale writes it back to AppSettings. The commands open the PIN,
 * finance filter, subscription and security screens, open the terms and privacy pages in the
 * external browser, log out, or delete the account after confirmation, clearing the stored PIN
 * before logging out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Locale = BrareRix.Models.Locale;

namespace BrareRix.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        readonly ICacheService CacheService;
        readonly IPlatformService PlatformService;
        readonly IAccountRepository AccountRepository;

        #region Properties

        /// <summary>
        /// Stays null unless the app's main page is a NavigationPage whose current page is a
        /// DashBoardPage when Initialize runs.
        /// </summary>
        public DashBoardViewModel DashBoardViewModel { get; set; }

        string mAppVersion;
        public string AppVersion
        {
            get { return mAppVersion; }
            set { SetProperty(ref mAppVersion, value); }
        }

        string mFrequency;
        public string Frequency
        {
            get { return mFrequency; }
            set { SetProperty(ref mFrequency, value); }
        }

        string mName;
        public string Name
        {
            get { return mName; }
            set { SetProperty(ref mName, value); }
        }

        string mDescription;
        public string Description
        {
            get { return mDescription; }
            set { SetProperty(ref mDescription, value); }
        }

        string mPotentialSummary;
        public string PotentialSummary
        {
            get { return mPotentialSummary; }
            set { SetProperty(ref mPotentialSummary, value); }
        }

        string mEmail;
        public string Email
        {
            get { return mEmail; }
            set { SetProperty(ref mEmail, value); }
        }

        List<Locale> mLocales;
        public List<Locale> Locales
        {
            get => mLocales;
            set => SetProperty(ref mLocales, value);
        }

        string mLocale;
        public string Locale
        {
            get => mLocale;
            set => SetProperty(ref mLocale, value);
        }
        Locale mSelectedLocaleItem;
        public Locale SelectedLocaleItem
        {
            get => mSelectedLocaleItem;
            set
            {
                // A null assignment falls back to the locale whose Value equals
                // AppSettings.Locale. Locales must already be set, because FirstOrDefault on a
                // null list throws.
                SetProperty(ref mSelectedLocaleItem, value == null ? Locales.FirstOrDefault(l => l.Value.Equals(AppSettings.Locale)) : value);
                // For example, if the stored locale is not in the list, both lookups give null and
                // AppSettings.Locale is reset to AppConstants.DefaultLocale.
                AppSettings.Locale = SelectedLocaleItem == null ? AppConstants.DefaultLocale : SelectedLocaleItem.Value;
            }
        }

        #endregion


        #region Constructor

        public SettingsViewModel(IMvxNavigationService navigationService,
                                IDialogService dialogService,
                                ICacheService cacheService,
                                IPlatformService platformService,
                                IAccountRepository accountRepository)
                                : base(navigationService, dialogService)
        {
            CacheService = cacheService;
            PlatformService = platformService;
            AccountRepository = accountRepository;
        }

        #endregion


        #region Overrides

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                if (navigationPage.CurrentPage is DashBoardPage dashboardPage)
                {
                    DashBoardViewModel = dashboardPage.ViewModel;                    
                }
            }
            // CacheService.UserInfo has to be populated before this screen initializes.
            Email = CacheService.UserInfo.Email;

            return base.Initialize();
        }

        /// <summary>
        /// The values are reloaded on every appearance, so changes made on other screens show up
        /// when the user returns.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            AppVersion = AppConfiguration.Instance.AppVersion;

            // The subscription name is taken from the Key of the returned pair and the description
            // from its Value.
            var subscription = HelperClasses.GetSubscriptionDetails();
            Name = subscription.Key;
            Description = subscription.Value;
            Locales = AppManager.Instance.GetSupportedLocale();
            // Locales is assigned first because the SelectedLocaleItem setter may read it. This
            // assignment also writes the locale back to AppSettings.
            SelectedLocaleItem = Locales.FirstOrDefault(l => l.Value.Equals(AppSettings.Locale));
            AppManager.Instance.TrackEvent("Navigate to Settings", null);
        }

        #endregion


        #region ViewEvents

        public IMvxAsyncCommand ChangePinCommand => new MvxAsyncCommand(ChangePin);

        async Task ChangePin()
        {
            await NavigationService.Navigate<ChangePinViewModel>();
        }

        public IMvxAsyncCommand ChangeFinanceFilterCommand => new MvxAsyncCommand(ChangeFinanceFilter);

        async Task ChangeFinanceFilter()
        {
            await NavigationService.Navigate<FinanceFilterViewModel>();
        }

        public IMvxAsyncCommand GoToManageSubscriptionCommand => new MvxAsyncCommand(GoToManageSubscription);
        async Task GoToManageSubscription()
        {
            await NavigationService.Navigate<AvailableSubscriptionsViewModel>();
        }

        public IMvxAsyncCommand DeleteAccountCommand => new MvxAsyncCommand(DeleteAccount);

        async Task DeleteAccount()
        {
            try
            {
                // The overload with two buttons returns true only when "Confirm" is chosen.
                // Cancelling skips to the finally block, where HideLoading runs anyway.
                if (await DisplayAlert(App.AppName, "Confirm to delete your reality account, this action is not reversible and all information regarding your account will be deleted from our systems.", "Confirm", "Close"))
                {
                    ShowLoading();
                    var result = await AccountRepository.DeleteAccount();
                    if (!result.IsSuccess)
                    {
                        // A failed result is turned into an exception so the general catch below
                        // records it and shows the retry message.
                        throw new Exception(result.Errors.ReturnAsString());
                    }
                    // The stored PIN is cleared before logging out.
                    AppSettings.ClearPin(AppSettings.YodleeAccount);
                    AppManager.Instance.TrackEvent("Delete account", null);
                    await DisplayAlert(App.AppName, result.Message, "Close");
                    // Logout runs only after the user dismisses the server's message.
                    Logout();
                }
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert("", ex.Message, "Close");
            }
            catch (Exception ex)
            {
                // The error is reported to App Center Crashes before the user sees the generic
                // message.
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Unable to process your request, please retry", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public IMvxAsyncCommand OpenTermsCommand => new MvxAsyncCommand(OpenTerms);

        async Task OpenTerms()
        {
            AppManager.Instance.TrackEvent("View terms of use", null);
            // BrowserLaunchMode.External opens the page in the system browser instead of inside
            // the app.
            await Browser.OpenAsync(new Uri(AppConstants.TermsOfServiceUrl), BrowserLaunchMode.External);
        }

        public IMvxAsyncCommand OpenPrivacyCommand => new MvxAsyncCommand(OpenPrivacy);

        async Task OpenPrivacy()
        {
            AppManager.Instance.TrackEvent("View privacy policy", null);
            await Browser.OpenAsync(new Uri(AppConstants.PrivacyPolicyUrl), BrowserLaunchMode.External);
        }

        public IMvxCommand ShowSecurityPopupCommand => new MvxCommand(ShowSecurityPopup);

        void ShowSecurityPopup()
        {
            AppManager.Instance.TrackEvent("Show Security Compliance", null);
            // The anonymous object passes IsFromOverview = false as a navigation parameter.
            ShowViewModel<SecuritySummaryViewModel>(new { IsFromOverview = false });
        }

        public IMvxCommand LogoutCommand => new MvxCommand(Signout);

        /// <summary>
        /// Only delegates to the base Logout.
        /// </summary>
        void Signout()
        {
            Logout();
        }

        #endregion
    }
}
