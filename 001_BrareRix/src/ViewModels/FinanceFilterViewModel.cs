/*
 * Lets the user review and save the pay-day date and income frequency that drive the finance
 * figures, and lists the linked accounts, which can be toggled on or off. A static suggestion pair
 * of date and recurrence name comes either through Prepare or from ToggleAccountState when the
 * server reports a different filter. The field initializers and Initialize read that pair before
 * falling back to AppSettings. Editing either field recomputes PotentialSummary. Save sends the
 * filter to the repository and, on success, writes it plus a derived From/To range into
 * AppSettings and closes with true, while Close returns false; both clear the suggestion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Commands;
using BrareRix.CommandResults;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
    /// <summary>
    /// Navigated to with a (date, recurrence) pair and closed with a bool that tells the caller
    /// whether a new filter was saved.
    /// </summary>
    public class FinanceFilterViewModel : BaseWithReturnObjectViewModel<KeyValuePair<string, string>, bool>
    {
        /// <summary>
        /// Assigned from the view side; while it is null, ManageAccounts passes the count check but
        /// opens nothing.
        /// </summary>
        public IFinanceFilterView View { get; set; }
        private readonly ICacheService CacheService;
        private readonly IUserPreferencesRepository UserPreferencesRepository;
        private readonly IYodleeRepository ServiceRepository;
        private ObservableCollection<LinkedAccountItemViewModel> mAccounts = new ObservableCollection<LinkedAccountItemViewModel>();
        /// <summary>
        /// Static, so it is shared by every instance and outlives a page. The default pair has a
        /// null Key and Value, which the code treats as "no suggestion". Only Save and Close reset
        /// it.
        /// </summary>
        private static KeyValuePair<string, string> suggestedFinanceFilter;
        /// <summary>
        /// Field initializers run at construction, before Prepare(parameter). They therefore read
        /// the static pair as it stood then, not a pair passed into this navigation, and a null
        /// part falls back to the stored setting.
        /// </summary>
        private string mLastCreditDate = suggestedFinanceFilter.Key ?? AppSettings.LastCreditDate;
        private string mFrequency = suggestedFinanceFilter.Value ?? AppSettings.IncomeRecurrance;
        private string mPotentialSummary;


        public FinanceFilterViewModel(IMvxNavigationService navigationService,
            IDialogService dialogService,
            ICacheService cacheService,
            IUserPreferencesRepository userPreferencesRepository,
            IYodleeRepository yodleeRepository)
            : base(navigationService, dialogService)
        {
            this.CacheService = cacheService;
            this.UserPreferencesRepository = userPreferencesRepository;
            this.ServiceRepository = yodleeRepository;
        }

        public override void Prepare()
        {
            base.Prepare();
        }
        public override void Prepare(KeyValuePair<string, string> parameter)
        {
            // Only a pair with both parts non-null replaces the suggestion; a partial or default
            // pair leaves any earlier suggestion in place.
            if (parameter.Key != null && parameter.Value != null)
                suggestedFinanceFilter = parameter;
        }

        public override async Task Initialize()
        {
            CacheService.CanBackToEnterPin = false;

            // The single & evaluates both sides. A complete suggestion drives the summary,
            // otherwise AppSettings does. Either way the strings must parse as a date and an
            // IncomeRecurrance name, or Parse throws out of Initialize.
            if (suggestedFinanceFilter.Key != null & suggestedFinanceFilter.Value != null)
            {
                PotentialSummary = HelperClasses.GetPotentialSummary(DateTime.Parse(suggestedFinanceFilter.Key), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), suggestedFinanceFilter.Value));
            }
            else
            {
                PotentialSummary = HelperClasses.GetPotentialSummary(DateTime.Parse(AppSettings.LastCreditDate), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), AppSettings.IncomeRecurrance));
            }
            await base.Initialize();
            // Load is async void and not awaited, so Initialize completes before the account list
            // arrives.
            Load();
        }

        public ObservableCollection<LinkedAccountItemViewModel> Accounts
        {
            get => mAccounts;
            set => SetProperty(ref mAccounts, value);
        }

        public string LastCreditDate
        {
            get => mLastCreditDate;
            set
            {
                // The stored value is the reformatted string, while the summary parses the raw
                // value. The Frequency setter later parses the stored form, so both forms must be
                // readable by DateTime.Parse.
                SetProperty(ref mLastCreditDate, value.ToYodleeDateString());
                PotentialSummary = HelperClasses.GetPotentialSummary(DateTime.Parse(value), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), Frequency));
            }
        }

        public string Frequency
        {
            get => mFrequency;
            set
            {
                SetProperty(ref mFrequency, value);
                // Pairs the new frequency with the stored, reformatted date.
                PotentialSummary = HelperClasses.GetPotentialSummary(DateTime.Parse(LastCreditDate), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), value));
            }
        }

        public string PotentialSummary
        {
            get => mPotentialSummary;
            set => SetProperty(ref mPotentialSummary, value);
        }

        /// <summary>
        /// Each read of the property builds a new command instance.
        /// </summary>
        public IMvxAsyncCommand SaveCommand => new MvxAsyncCommand(Save);
        private async Task Save()
        {
            try
            {
                ShowLoading();
                // An empty or null Frequency is sent as Monthly: for example, Frequency "" yields
                // Recurrance Monthly in the command.
                var response = await UserPreferencesRepository.UpdateFinancialFilter(new UpdateFinancialFilterCommand
                {
                    LastCreditDate = LastCreditDate,
                    Recurrance = (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), string.IsNullOrEmpty(Frequency) ? "Monthly" : Frequency)
                });
                // A rejected response is turned into an exception so it lands in the general
                // catch, where it is tracked and the generic alert is shown.
                if (!response.IsSuccess)
                {
                    throw new Exception(response.Errors.ReturnAsString());
                }
                else if (response.IsSuccess)
                {
                    AppManager.Instance.TrackEvent("Change finance filter", new Dictionary<string, string>
                    {
                        {"Frequency", Frequency }
                    });
                    // Local settings change only after the server has accepted the filter.
                    AppSettings.IncomeRecurrance = Frequency;
                    AppSettings.LastCreditDate = LastCreditDate;
                    // The range ends at the last credit date itself (To), and From is derived by
                    // GetFromDate from that date and the frequency.
                    AppSettings.From = HelperClasses.GetFromDate(DateTime.Parse(LastCreditDate), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), Frequency));
                    AppSettings.To = DateTime.Parse(LastCreditDate).ToYodleeDateString();
                    // Hands true back to the page that awaited this one.
                    Return(true);
                }
            }
            catch (NoInternetException enEx)
            {
                await DisplayAlert("", enEx.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                // Runs on success and failure alike, so a failed save also discards the suggestion
                // even though the page stays open.
                suggestedFinanceFilter = new KeyValuePair<string, string>();
                HideLoading();
            }
        }

        public IMvxAsyncCommand ClosePageCommand => new MvxAsyncCommand(Close);
        private async Task Close()
        {

            try
            {
                // False tells the caller that nothing was saved.
                Return(false);
            }
            catch (NoInternetException enEx)
            {
                await DisplayAlert("", enEx.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                suggestedFinanceFilter = new KeyValuePair<string, string>();
                HideLoading();
            }
        }

        public IMvxAsyncCommand SaveAccountDialogCommand => new MvxAsyncCommand(SaveAccountDialog);
        private async Task SaveAccountDialog()
        {
        }

        public IMvxAsyncCommand CloseAccountDialogCommand => new MvxAsyncCommand(CloseAccountDialog);
        private async Task CloseAccountDialog()
        {

        }
        public IMvxAsyncCommand ShowIncomeDayInfoCommand => new MvxAsyncCommand(ShowIncomeDayInfo);
        private async Task ShowIncomeDayInfo()
        {
            try
            {
                // The three info commands only show fixed explanatory text; their catch blocks
                // cover a failing alert.
                await DisplayAlert(App.AppName, "Pay Day date is used to provide the most accurate view of your financial information as it gives the most realistic income vs expense.\n\nWe calculate this automatically but you may need to update it depending on which accounts your are using and what information you are trying to find.", "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Could not proces your request, please retry", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public IMvxAsyncCommand ShowFrequencyInfoCommand => new MvxAsyncCommand(ShowFrequencyInfo);
        private async Task ShowFrequencyInfo()
        {
            try
            {
                await DisplayAlert(App.AppName, "Suggested Frequency of Income is a metric we auto calculate by determining the time between your two largest income credits, i.e. your pay period. \n\nIf the auto calculated figures do not reflect your real pay period and dates, you can use this control to improve the accuracy between income and expense so that you get the most realistic potential savings figures", "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Could not proces your request, please retry", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public IMvxAsyncCommand ShowAccountInfoCommand => new MvxAsyncCommand(ShowAccountInfo);
        private async Task ShowAccountInfo()
        {
            try
            {
                await DisplayAlert(App.AppName, "Toggle accounts on and off to visualise spending and predict dream realisation scenarios.\n\nAn example could be toggling on a daily expense account to see where money is going using the expense categorisation visualisation to identify savings opportunities or toggling on a savings account to predict when you can turn your dreams into reality", "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Could not proces your request, please retry", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public IMvxAsyncCommand ManageAccountsCommand => new MvxAsyncCommand(ManageAccounts);
        private async Task ManageAccounts()
        {
            try
            {
                // With no linked accounts, the user is told to link one and the dialog is not
                // opened.
                if (Accounts.Count == 0)
                {
                    await DisplayAlert(App.AppName, "Please link your account first", "Close");
                    return;
                }
                View?.ShowAccountsDialog();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Could not proces your request, please retry", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Closes this view model through the navigation service, completing the caller's awaited
        /// result with the given bool. It is async void, so callers cannot await the close.
        /// </summary>
        public async void Return(bool result)
        {
            await NavigationService.Close(this, result);
        }

        /// <summary>
        /// Fetches the linked accounts, rebuilds Accounts as a new collection and stores an offline
        /// copy.
        /// </summary>
        private async void Load()
        {
            ShowLoading();
            try
            {
                var response = await ServiceRepository.GetAccounts();
                // An unsuccessful response or a null account list leaves Accounts unchanged and
                // shows no message.
                if (response.IsSuccess)
                {
                    if (response.Account != null)
                    {
                        // Each item gets this view model as its parent, which lets it call back
                        // into ToggleAccountState.
                        var accounts = response.Account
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
                        // The whole collection is replaced rather than updated in place, so
                        // bindings see a single property change.
                        Accounts = new ObservableCollection<LinkedAccountItemViewModel>(accounts);
                        // The offline copy is rewritten on every successful load from the freshly
                        // built collection.
                        AppSettings.SaveOfflineLinkedAccounts(Accounts.ToOfflineAccount());
                    }
                }
            }
            catch (NoInternetException enEx)
            {
                await DisplayAlert("", enEx.Message, "Close");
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

        /// <summary>
        /// Called by account items. It returns true only when the server accepts the toggle, and
        /// returns false after showing an alert on rejection or error.
        /// </summary>
        public async Task<bool> ToggleAccountState(YodleeAccount account, bool state)
        {
            try
            {
                ShowLoading();
                // The request and the property updates below run inside Task.Run on a thread-pool
                // thread.
                var result = await Task.Run(async () =>
                {
                    var response = await UserPreferencesRepository.ToggleAccountState(new ToggleAccountStateCommand
                    {
                        Account = account,
                        State = state
                    });
                    if (response.IsSuccess)
                    {
                        // The local account state changes only when the server has accepted the
                        // toggle.
                        AppSettings.ChangeAccountState(account.Id.ToString(), state);
                        if (response.Filter != null)
                        {
                            // Compares only the calendar day and the recurrence name, and the
                            // single | evaluates both. For example, if both sides have the same
                            // day but the settings hold Monthly and the server returns another
                            // recurrence, the filter counts as different.
                            if (DateTime.Parse(AppSettings.LastCreditDate).Date != DateTime.Parse(response.Filter.LastCreditDate).Date | AppSettings.IncomeRecurrance != response.Filter.Recurrance.ToString())
                            {
                                // A differing server filter is stored as the suggestion and shown
                                // in the fields, not saved. It reaches the settings only if the
                                // user then taps Save.
                                suggestedFinanceFilter = new KeyValuePair<string, string>(response.Filter.LastCreditDate, response.Filter.Recurrance.ToString());
                                if (suggestedFinanceFilter.Key != null & suggestedFinanceFilter.Value != null)
                                {
                                    // The LastCreditDate setter first computes a summary with the
                                    // old Frequency, then the Frequency setter recomputes it with
                                    // the new one. The next line recomputes it again from the raw
                                    // suggestion, so the final summary reflects both new values.
                                    LastCreditDate = suggestedFinanceFilter.Key;
                                    Frequency = suggestedFinanceFilter.Value;
                                    PotentialSummary = HelperClasses.GetPotentialSummary(DateTime.Parse(suggestedFinanceFilter.Key), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), suggestedFinanceFilter.Value));
                                }
                                else
                                {
                                    PotentialSummary = HelperClasses.GetPotentialSummary(DateTime.Parse(AppSettings.LastCreditDate), (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), AppSettings.IncomeRecurrance));
                                }
                            }
                        }
                    }
                    // The result is the server's success flag, whether or not a differing filter
                    // was found.
                    return response.IsSuccess;
                });
                // Only a rejected toggle shows this alert; exceptions are reported by the catch
                // blocks below.
                if (!result)
                {
                    await DisplayAlert("", "Cannot toggle account state. Please try again", "OK");
                }
                return result;
            }
            catch (NoInternetException enEx)
            {
                await DisplayAlert("", enEx.Message, "Close");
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
            }
        }
    }
}
