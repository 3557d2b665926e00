/*
 * Drives the linked accounts screen: each time the view appears it fetches accounts from
 * ServiceRepository, wraps each one in a LinkedAccountItemViewModel whose ParentViewModel points
 * back here, and recomputes the flags the page binds to. Rows call UnlinkAccount to remove
 * themselves after a confirmed server call. ToggleAccountState sends an active or inactive change
 * through UserPreferencesRepository and may offer the finance filter page when the server returns
 * a filter that differs from the saved one. Linking a new account depends on CanAddAccounts and
 * otherwise offers a subscription purchase. Each network path shows a loading indicator, hides it
 * in a finally block and reports failures with alerts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.CommandResults;
using BrareRix.Commands;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.Pages;
using BrareRix.ViewModels.Base;
using BrareRix.Helper;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Services;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace BrareRix.ViewModels
{
    public class LinkedAccountsViewModel : BaseViewModel
    {
        private readonly IYodleeRepository ServiceRepository;
        private readonly IUserPreferencesRepository UserPreferencesRepository;

        /// <summary>
        /// Filled in Initialize only when the root navigation page's current page is a
        /// DashBoardPage; otherwise it stays null.
        /// </summary>
        public DashBoardViewModel DashBoardViewModel { get; set; }
       

        string mCobSession { get; set; } = string.Empty;

        string mUserSession { get; set; } = string.Empty;

        /// <summary>
        /// Stays false until a load succeeds, so LinkAccount shows the purchase prompt if it runs
        /// before the first load completes.
        /// </summary>
        bool mCanAddAccounts;
        public bool CanAddAccounts
        {
            get { return mCanAddAccounts; }
            set { SetProperty(ref mCanAddAccounts, value); }
        }

        ObservableCollection<LinkedAccountItemViewModel> mAccounts = new ObservableCollection<LinkedAccountItemViewModel>();
        public ObservableCollection<LinkedAccountItemViewModel> Accounts
        {
            get { return mAccounts; }
            set { SetProperty(ref mAccounts, value); }
        }

        /// <summary>
        /// Set in Load's finally block and after a successful unlink: true exactly when Accounts is
        /// empty.
        /// </summary>
        bool mHasNoAccount;
        public bool HasNoAccount
        {
            get { return mHasNoAccount; }
            set { SetProperty(ref mHasNoAccount, value); }
        }

        /// <summary>
        /// True when at least one listed account is inactive; recomputed after a load, an unlink
        /// and a toggle.
        /// </summary>
        bool mShowHeader;
        public bool ShowHeader
        {
            get { return mShowHeader; }
            set { SetProperty(ref mShowHeader, value); }
        }

        public LinkedAccountsViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IYodleeRepository serviceRepository, IUserPreferencesRepository userPreferencesRepository) : base(navigationService, dialogService)
        {
            ServiceRepository = serviceRepository;
            UserPreferencesRepository = userPreferencesRepository;
            // Registers this instance with the repository as its ViewModelAction.
            ServiceRepository.ViewModelAction = this;
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            // Reads the dashboard from the live page stack rather than from navigation parameters;
            // the pattern matches leave DashBoardViewModel unset when the root is not a
            // NavigationPage.
            if(Application.Current.MainPage is NavigationPage navPage)
            {
                if(navPage.CurrentPage is DashBoardPage page)
                {
                    DashBoardViewModel = page.ViewModel;
                }
            }
            return base.Initialize();
        } 

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            AppManager.Instance.TrackEvent("Navigate to linked accounts");
            // Load is async void, so ViewAppeared returns before the accounts arrive; because it
            // runs on every appearance, the list is fetched again when the user comes back from
            // pages opened here.
            Load();
        }

        public IMvxAsyncCommand ChangeFinanceFilterCommand
        {
            get
            {
                return new MvxAsyncCommand(ChangeFinanceFilter);
            }
        }

        private async Task ChangeFinanceFilter()
        {
            // Navigate returns the bool result that the filter page closes with, and only true
            // triggers a reload.
            if (await NavigationService.Navigate<FinanceFilterViewModel, bool>())
            {
                Load();
            }
        }

        public IMvxAsyncCommand LinkAccountCommand
        {
            get
            {
                return new MvxAsyncCommand(LinkAccount);
            }
        }

        private async Task LinkAccount()
        {
            if (CanAddAccounts)
            {
                // The security summary replaces the link flow once: the flag is cleared after it
                // is shown, so the next tap goes to LinkAccountViewModel.
                if (AppSettings.ShowSecurityPopup)
                {
                    ShowViewModel<SecuritySummaryViewModel>(new { IsFromOverview = true });
                    AppSettings.ShowSecurityPopup = false;
                }
                else
                {
                    AppManager.Instance.TrackEvent("Link account");
                    await NavigationService.Navigate<LinkAccountViewModel>();
                }
            }
            else
            {
                // A true result means the user chose "Purchase"; "Later" simply closes the alert.
                if (await DisplayAlert(App.AppName, $"You've reached the limit of {AppSettings.MaxAccounts} accounts, purchase a subscription to add more accounts", "Purchase", "Later"))
                {
                    await GoToSubscriptionPage();
                }
            }
        }

        public IMvxAsyncCommand ShowComplianceCommand
        {
            get
            {
                return new MvxAsyncCommand(ShowCompliance);
            }
        }

        private async Task ShowCompliance()
        {
            AppManager.Instance.TrackEvent("Show Security Compliance");

            await Xamarin.Essentials.Browser.OpenAsync(new Uri(AppConstants.SecurityComplianceUrl), Xamarin.Essentials.BrowserLaunchMode.External);
        }

        private async void Load()
        {
            ShowLoading();
            try
            {
                YodleeAccountResponse response = await ServiceRepository.GetAccounts();
                if (response.IsSuccess)
                {
                    // A successful response with a null Account list leaves Accounts unchanged but
                    // allows adding, as if there were no accounts.
                    if (response.Account != null)
                    {
                        var accounts=response.Account.Select(r => new LinkedAccountItemViewModel {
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

                        // Replaces the whole collection instead of clearing it, so the property
                        // setter raises a single change notification for the new list.
                        Accounts = new ObservableCollection<LinkedAccountItemViewModel>(
                       accounts);
                        CanAddAccounts = AppManager.Instance.CanAddAccounts(accounts);

                        // Stores an offline copy of the freshly loaded list, built with
                        // ToOfflineAccount.
                        AppSettings.SaveOfflineLinkedAccounts(Accounts.ToOfflineAccount());
                    }
                    else
                        CanAddAccounts = true;
                }
            }
            catch (NoInternetException nie)
            {
                await DisplayAlert("", nie.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
                // Runs in finally, so after a failed or throwing fetch the flags reflect the list
                // that was already shown; when the first load fails, Accounts is still empty and
                // HasNoAccount becomes true.
                HasNoAccount = Accounts.Count == 0;
                ShowHeader = Accounts.Count > 0 && Accounts.Any(a => !a.IsActive);
            }
        }

        public async Task UnlinkAccount(LinkedAccountItemViewModel item) 
        {
            try
            {
                ShowLoading();

                // Nothing is sent if the user picks Cancel; the loading indicator is still hidden
                // in finally.
                var userDecision = await DisplayAlert(App.AppName, "Confirm to unlink your account: " + item.AccountNumber, "Confirm", "Cancel");
                if (userDecision)
                { 
                    // Copies the row's fields into the account sent to the server, with State
                    // false.
                    var response = await ServiceRepository.UnlinkAccount(new YodleeUnlinkAccountCommandV2 {
                        Account = new YodleeAccountViewModel {
                            Id = item.Id,
                            ProviderAccountId = item.ProviderAccountId,
                            ProviderId = item.ProviderId,
                            Type = item.Type,
                            Container = item.Container,
                            AccountNumber = item.AccountNumber,
                            AccountName = item.AccountName,
                            ProviderName = item.ProviderName,
                            DisplayName = item.DisplayName,
                            Value = item.Value,
                            Currency = item.Currency,
                            IsAsset = item.IsAsset,
                            IsActive = item.IsActive
                        },
                        State = false
                    });
					
                    if (response.IsSuccess)
                    {
                        AppManager.Instance.TrackEvent("Unlink account");

                        // Only on success is the row removed locally and the flags recomputed,
                        // with no new fetch; removing the only inactive row out of three, for
                        // example, turns ShowHeader false.
                        Accounts.Remove(item);
                        ShowHeader = Accounts.Count > 0 && Accounts.Any(a => !a.IsActive);
                        // Recomputed from the remaining rows, so unlinking can allow adding
                        // accounts again.
                        CanAddAccounts = AppManager.Instance.CanAddAccounts(Accounts.ToList());
                        HasNoAccount = Accounts.Count == 0;
                        await DisplayAlert(App.AppName, "Account unlinked", "Close");
                    }
                    else
                    {
                        await DisplayAlert("", "Could not process your request at the moment", "Close");
                    }
                }
            }
            catch (NoInternetException nie)
            {
                await DisplayAlert("", nie.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public async Task<bool> ToggleAccountState(YodleeAccount account, bool state)
        {
            try 
            {
                ShowLoading();
                // The repository call and the saved-state update run on a thread-pool thread; the
                // prompt that may follow is sent back to the main thread because it shows UI.
                bool result = await Task.Run(async () => {
                    var response = await UserPreferencesRepository.ToggleAccountState(new ToggleAccountStateCommand { 
                        Account = account,
                        State = state
                    });

                    if (response.IsSuccess)
                    {
                        // The local saved state changes only after the server accepts the change,
                        // keyed by the account id as a string.
                        AppSettings.ChangeAccountState(account.Id.ToString(), state);

                        // Compares the calendar date of LastCreditDate and the recurrence text;
                        // either difference triggers the prompt. DateTime.Parse throws when either
                        // date string cannot be parsed, and that exception reaches the general
                        // catch below through the awaited task.
                        if (response.Filter != null)
                        {
                            //If there's a change in the previous settings for finance filter, show the filter page
                            if (DateTime.Parse(AppSettings.LastCreditDate).Date != DateTime.Parse(response.Filter.LastCreditDate).Date
                                | AppSettings.IncomeRecurrance != response.Filter.Recurrance.ToString())
                            {
                                // The prompt is not awaited, so ToggleAccountState can return
                                // before the user answers it.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => 
                                {
                                    if (await DisplayAlert(App.AppName, "Looks like your financial filter has changed, Review to edit", "Review", "Nevermind"))
                                    {
                                        await ShowFinanceFilterScreen(response.Filter.LastCreditDate, response.Filter.Recurrance.ToString());
                                    }
                                });
                            }
                        }
                    }

                    return response.IsSuccess;
                });

                // False means the server rejected the change; the caller also receives false.
                if(!result)
                {
                    await DisplayAlert("", $"Cannot toggle account state. Please try again", "OK");
                }

                return result;
            }
            catch (NoInternetException nie)
            {
                await DisplayAlert("", nie.Message, "Close");

                return false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");

                return false;
            }
            finally
            {
                HideLoading();
                // Recomputed on every outcome from the IsActive values of the rows in Accounts,
                // which this method does not change itself.
                ShowHeader = Accounts.Count > 0 && Accounts.Any(a => !a.IsActive);
            }
        }

        private async Task ShowFinanceFilterScreen(string lastCreditDate, string recurrance)
        {
            try
            {
                ShowLoading();

                // Passes the server's date as the key and its recurrence as the value of a single
                // pair for the filter page.
                await NavigationService.Navigate<FinanceFilterViewModel, KeyValuePair<string, string>>(
                    new KeyValuePair<string, string>(lastCreditDate, recurrance));
            }
            catch(Exception ex)
            {
                // Any navigation failure becomes a retry alert, and the loading indicator is still
                // hidden in finally.
                await DisplayAlert("", "Cannot show finance filter page, please retry", "OK");
            }
            finally
            {
                HideLoading();
            }
        }

        private async Task GoToSubscriptionPage()
        {
            // On Android the subscription page is pushed onto the current stack; on other
            // platforms ClearStackAndNavigateToPage is used instead.
            if (Device.RuntimePlatform == Device.Android)
                await NavigationService.Navigate<AvailableSubscriptionsViewModel>();
            else
                await this.ClearStackAndNavigateToPage<AvailableSubscriptionsViewModel>();
        }
    }
}
