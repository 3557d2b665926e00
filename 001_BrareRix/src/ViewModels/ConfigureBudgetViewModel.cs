/*
 * Lets the user create or edit a budget by choosing linked accounts and transaction categories,
 * then saving or deleting it through the budget repository. Prepare(BudgetVm) stores the budget
 * and its add/edit mode, and must run before Initialize, because LoadData and Save read BudgetVm.
 * Initialize loads categories and then accounts from the Yodlee repository into selectable item
 * lists, pre-checking items from the budget's saved ids when editing. Replacing either list
 * through its property setter refreshes a count label and reruns a validation that can show a
 * dialog. On a successful save or delete the page pops back to BudgetViewModel and a
 * MessagingCenter message names that class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Microsoft.AppCenter.Crashes;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using BrareRix.ViewModels.Base;
using BrareRix.Models;
using BrareRix.CommandResults.Budget;
using BrareRix.Services;
using BrareRix.Repositories;
using Newtonsoft.Json;
using BrareRix.ViewModels.Data.Items;
using BrareRix.ViewModels.Data;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Infrastructure;
using Xamarin.Forms;
using BrareRix.Helper;
namespace BrareRix.ViewModels
{
    /// <summary>
    /// View model bound to the budget configuration page; it shows account and category dialogs
    /// through the optional View and talks to the server only through the two repositories.
    /// </summary>
    public class ConfigureBudgetViewModel : BaseWithObjectViewModel<BudgetVm>
    {

        #region fields
        /// <summary>
        /// Categories sorted by name, with the "All" marker (Id -1) inserted at index 0; it stays
        /// null if the category request fails.
        /// </summary>
        private List<YodleeCategory> transactionCategories;
        /// <summary>
        /// Set by Prepare(BudgetVm); Save writes the chosen account and category ids back into this
        /// same object before sending it.
        /// </summary>
        BudgetVm BudgetVm;
        /// <summary>
        /// Starts with the same fallback text that the Category setter uses for a null or empty
        /// value.
        /// </summary>
        string mCategoryText = "Category";
        string mCategory;
        string mTotalSelectedCategories;
        string mTotalSelectedAccounts;
        string mCurrentTransactionCategoryOnPicker;

        /// <summary>
        /// Starts empty so that the Count checks in ManageAccounts and SelectCategories work even
        /// if LoadData has not filled it.
        /// </summary>
        ObservableCollection<LinkedAccountItemViewModel> mAccounts = new ObservableCollection<LinkedAccountItemViewModel>();
        /// <summary>
        /// Index 0 holds the "All" marker once LoadData succeeds; SelectAllCategories relies on
        /// that position.
        /// </summary>
        ObservableCollection<CategoryItemViewModel> mCategories = new ObservableCollection<CategoryItemViewModel>();
        /// <summary>
        /// Holds category names only, without the "All" marker, because it is built before the
        /// marker is inserted.
        /// </summary>
        ObservableCollection<string> mSuggestionCategories = new ObservableCollection<string>();

        bool mIsAdding;
        bool mIsEditing;

        readonly IYodleeRepository YodleeRepository;
        readonly IBudgetRepository BudgetRepository;
        #endregion

        #region constructor
        public ConfigureBudgetViewModel(IMvxNavigationService navigationService,
             IDialogService dialogService, IYodleeRepository yodleeRepository, IBudgetRepository budgetRepository)
            : base(navigationService, dialogService)
        {
            YodleeRepository = yodleeRepository;
            BudgetRepository = budgetRepository;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Only calls the base method and leaves BudgetVm unset, so LoadData and Save need the
        /// typed overload to have run.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
        }

        /// <summary>
        /// Calls the parameterless base Prepare, not the typed one; if Action is neither Add nor
        /// Edit, IsAdding and IsEditing are both false.
        /// </summary>
        public override void Prepare(BudgetVm parameter)
        {
            base.Prepare();
            BudgetVm = parameter;
            IsAdding = BudgetVm.Action == ModelAction.Add;
            IsEditing = BudgetVm.Action == ModelAction.Edit;
        }

        public IConfigureBudgetView View { get; set; }
        /// <summary>
        /// LoadData catches and shows its own errors, so Initialize completes even when loading
        /// fails.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            await LoadData();
        }
        #endregion

        #region properties

        public string Category
        {
            get => mCategory;
            set
            {
                SetProperty(ref mCategory, value);
                // Keeps CategoryText in step with Category: "" or null gives "Category", and
                // "Groceries" gives "Groceries".
                CategoryText = string.IsNullOrEmpty(mCategory) ? "Category" : mCategory;
            }
        }

        public string CategoryText
        {
            get => mCategoryText;
            set => SetProperty(ref mCategoryText, value);
        }

        public string TotalSelectedCategories
        {
            get => mTotalSelectedCategories;
            set => SetProperty(ref mTotalSelectedCategories, value);
        }

        public string TotalSelectedAccounts
        {
            get => mTotalSelectedAccounts;
            set => SetProperty(ref mTotalSelectedAccounts, value);
        }

        public ObservableCollection<LinkedAccountItemViewModel> Accounts
        {
            get
            {
                return mAccounts;
            }
            set
            {
                SetProperty(ref mAccounts, value);
                // Each assignment recomputes TotalSelectedAccounts and reruns validation without
                // awaiting it, so assigning a list with no active account pops the "select
                // at-least 1 account" dialog.
                RefreshSelectedAccountsCount(value.ToList());
            }
        }

        public ObservableCollection<CategoryItemViewModel> Categories
        {
            get
            {
                return mCategories;
            }
            set
            {
                SetProperty(ref mCategories, value);
                // Same as Accounts: assignment refreshes TotalSelectedCategories and may show the
                // "select at-least 1 category" dialog when nothing is active.
                RefreshSelectedCategoriesCount(value.ToList());
            }
        }

        public ObservableCollection<string> SuggestionCategories
        {
            get
            {
                return mSuggestionCategories;
            }
            set
            {
                SetProperty(ref mSuggestionCategories, value);
            }
        }

        public string CurrentTransactionCategoryOnPicker
        {
            get => mCurrentTransactionCategoryOnPicker;
            set => SetProperty(ref mCurrentTransactionCategoryOnPicker, value);
        }

        public bool IsAdding
        {
            get { return mIsAdding; }
            set { SetProperty(ref mIsAdding, value); }
        }

        public bool IsEditing
        {
            get { return mIsEditing; }
            set { SetProperty(ref mIsEditing, value); }
        }
        #endregion

        #region command
        /// <summary>
        /// A new command instance is created on every read of this property.
        /// </summary>
        public IMvxAsyncCommand SaveCommand => new MvxAsyncCommand(Save);

        private async Task Save()
        {
            try
            {
                ShowLoading();
                // Only accounts the user left checked go into the budget.
                BudgetVm.ListAccount = Accounts.Where(a => a.IsActive).Select(c => c.Id).ToList();
                // When the "All" marker is checked, every real category id is saved, whatever its
                // own flag: All checked with A and B unchecked gives [A, B].
                if (Categories.Any(c => c.Id == -1 && c.IsActive))
                {
                    BudgetVm.ListCategory = Categories.Where(c => c.Id != -1).Select(ct => (long)ct.Id).ToList();
                }
                else
                {
                    // Without "All", only individually checked categories are saved, and the
                    // marker's -1 is always excluded.
                    BudgetVm.ListCategory = Categories.Where(c => c.Id != -1 && c.IsActive).Select(ct => (long)ct.Id).ToList();
                }

                // Both checks run even if the first fails, so the user can see two dialogs in a
                // row; nothing is sent unless both pass.
                bool isValidAccounts = await ValidateSelectedAccountsCount();
                bool isValidCategories = await ValidateSelectedCategoriesCount();

                if (isValidAccounts && isValidCategories)
                {
                    if (BudgetVm.Action == ModelAction.Add)
                    {
                        // The duration label is parsed case-insensitively into IncomeRecurrance; a
                        // label with no match throws and lands in the general catch below.
                        IncomeRecurrance durationType = (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance),BudgetVm.Statistics.DurationLabel, true);
                        // The start date is sent as a UTC round-trip ("O") string, and the id
                        // lists are serialized separately, so accounts and categories travel as
                        // JSON text such as "[12,34]".
                        var budget = new { name = BudgetVm.Name, amount = BudgetVm.Statistics.ThresholdValue, date = BudgetVm.Statistics.StartDate.ToUniversalTime().ToString("O"), durationType = (int)durationType, accounts = JsonConvert.SerializeObject(BudgetVm.ListAccount), categories = JsonConvert.SerializeObject(BudgetVm.ListCategory) };
                        AddBudgetResponse saveResult = await  BudgetRepository.AddBudget(budget);

                        if (saveResult.IsSuccess)
                        {

                            // Popping and then messaging lets BudgetViewModel react to the change;
                            // the early return skips the error alert.
                            PopToPage<BudgetViewModel>();
                            MessagingCenter.Send(nameof(BudgetViewModel), nameof(BudgetViewModel));
                            return;
                        }

                        // On a failed response the server errors are joined one per line into a
                        // single alert.
                        await DisplayAlert(string.Empty,
                                              string.Join(Environment.NewLine, saveResult.Errors),
                                              "Close");
                    }
                    else
                    {
                        IncomeRecurrance durationType = (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), BudgetVm.Statistics.DurationLabel, true);
                        // The update payload is the add payload plus the budget id and
                        // resetIsEceeded set to false.
                        var budget = new { id =BudgetVm.Id,name = BudgetVm.Name, amount = BudgetVm.Statistics.ThresholdValue, date = BudgetVm.Statistics.StartDate.ToUniversalTime().ToString("O"), durationType = (int)durationType, accounts = JsonConvert.SerializeObject(BudgetVm.ListAccount), categories = JsonConvert.SerializeObject(BudgetVm.ListCategory),resetIsEceeded=false };
                        ApiResponse saveResult = await  BudgetRepository.UpdateBudget(budget);

                        if (saveResult.IsSuccess)
                        {
                            PopToPage<BudgetViewModel>();
                            MessagingCenter.Send(nameof(BudgetViewModel), nameof(BudgetViewModel));
                            return;
                        }


                        await DisplayAlert(string.Empty,
                                              string.Join(Environment.NewLine, saveResult.Errors),
                                              "Close");
                    }
                }

            }
            catch (NoInternetException ex)
            {
                // A lost connection shows the exception's own message and is not reported to crash
                // tracking.
                await DisplayAlert(string.Empty, ex.Message, "Close");
                return;
            }
            catch (Exception ex)
            {
                // Every other failure, including a bad duration label, is reported to App Center
                // and replaced by a generic message.
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty,
                           "Could not process your request at the moment",
                           "Close");
                return;
            }
            finally
            {
                // Runs on every path, including after the early returns on success.
                HideLoading();
            }
        }

        public IMvxAsyncCommand ManageAccountsCommand => new MvxAsyncCommand(ManageAccounts);

        private async Task ManageAccounts()
        {
            try
            {
                // With no linked accounts loaded, the dialog is not opened and the user is told to
                // link one.
                if (Accounts.Count == 0)
                {
                    await DisplayAlert(App.AppName, "Please link your account first", "Close");
                    return;
                }
                // If no view is attached, nothing opens and no error is raised.
                View?.ShowAccountsDialog();
            }

            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, $"Could not proces your request, please retry", "Close");
            }
            finally
            {
                // This method never calls ShowLoading, but it still hides the indicator on exit.
                HideLoading();
            }
        }

        public IMvxAsyncCommand SelectCategoriesCommand => new MvxAsyncCommand(SelectCategories);

        private async Task SelectCategories()
        {
            try
            {
                // An empty list means LoadData did not fill categories, for example when the
                // category request failed.
                if (Categories.Count == 0)
                {
                    await DisplayAlert(App.AppName, "No category found", "Close");
                    return;
                }

                View?.ShowCategoryDialog();
            }

            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, $"Could not proces your request, please retry", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public IMvxAsyncCommand DeleteCommand => new MvxAsyncCommand(Delete);

        private async Task Delete()
        {
            try
            {
                ShowLoading();
                // Deletes by the id of the budget passed to Prepare; success follows the same
                // pop-and-notify path as Save.
                ApiResponse deleteResponse = await BudgetRepository.DeleteBudget(BudgetVm.Id);
                if (deleteResponse.IsSuccess)
                {
                    PopToPage<BudgetViewModel>();
                    MessagingCenter.Send(nameof(BudgetViewModel), nameof(BudgetViewModel));
                    return;
                }
                await DisplayAlert(string.Empty,
                                       string.Join(Environment.NewLine, deleteResponse.Errors),
                                       "Close");

            }
            catch (NoInternetException ex)
            {
                // As in Save, a lost connection shows its own message without crash tracking.
                await DisplayAlert(string.Empty, ex.Message, "Close");
                return;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty,
                           "Could not process your request at the moment",
                           "Close");
                return;
            }
            finally
            {
                HideLoading();
            }
        }
        #endregion

        #region helper
        private async Task LoadData()
        {
            try
            {
                ShowLoading();
                // Categories load first and accounts second; a failed category response still lets
                // accounts load, but an exception skips the account request.
                YodleeCategoryResponse yodleeCategoryResult = await YodleeRepository.GetCategories();
                if (yodleeCategoryResult.IsSuccess)
                {
                    // Sorting happens before the marker is inserted, so "All" stays first no
                    // matter how it would sort.
                    transactionCategories = yodleeCategoryResult.TransactionCategory.OrderBy(c => c.Category).ToList();
                    SuggestionCategories = new ObservableCollection<string>(transactionCategories.Select(c => c.Category));

                    // The marker's Id -1 is how Save, SelectAllCategories and the selection
                    // filters tell it apart from real categories.
                    transactionCategories.Insert(0, new YodleeCategory { Category = "All", Id = -1 });
                    // Start with only "All" checked; this assignment already fires the count
                    // refresh, and the branches below assign again.
                    Categories = new ObservableCollection<CategoryItemViewModel>(transactionCategories.Select(c => new CategoryItemViewModel { Id = c.Id, Category = c.Category, IsActive = c.Id == -1}));

                    if (BudgetVm.Action == ModelAction.Edit)
                    {
                        // The count is compared with the list size minus the "All" marker, so a
                        // budget holding every category shows as "All".
                        if (BudgetVm.ListCategory.Count == transactionCategories.Count - 1)
                        {
                            Categories = new ObservableCollection<CategoryItemViewModel>(transactionCategories.Select(c => new CategoryItemViewModel { Id = c.Id, Category = c.Category, IsActive = c.Id == -1 }));
                        }
                        else
                        {
                            // Only categories whose id the saved budget holds are checked, and
                            // "All" stays unchecked because -1 is never a saved id.
                            Categories = new ObservableCollection<CategoryItemViewModel>(transactionCategories.Select(c => new CategoryItemViewModel { Id = c.Id, Category = c.Category, IsActive = BudgetVm.ListCategory.Contains(c.Id) }));
                        }
                    }
                    else
                    {
                            // A new budget starts with "All" checked, which Save turns into every
                            // real category id.
                            Categories = new ObservableCollection<CategoryItemViewModel>(transactionCategories.Select(c => new CategoryItemViewModel { Id = c.Id, Category = c.Category, IsActive = c.Id == -1 }));
                    }
                }



                YodleeAccountResponse yodleeAccountResult = await YodleeRepository.GetAccounts();
                if (yodleeAccountResult.IsSuccess)
                {
                    // A null account list leaves Accounts as it was, empty after construction.
                    if (yodleeAccountResult.Account != null)
                    {
                        List<LinkedAccountItemViewModel> accounts = new List<LinkedAccountItemViewModel>();

                        // Both edit branches below build the same items, so any saved budget is
                        // matched by id whatever the counts are.
                        if (BudgetVm.Action == ModelAction.Edit)
                        {
                            // When the saved budget holds as many accounts as are linked now, each
                            // linked account is still checked only if the budget holds its id.
                            if (BudgetVm.ListAccount.Count == yodleeAccountResult.Account.Count)
                            {
                                accounts = yodleeAccountResult.Account.Select(r => new LinkedAccountItemViewModel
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
                                    IsActive = BudgetVm.ListAccount.Contains(r.Id),
                                    ParentViewModel = this
                                }).ToList();
                            }
                            else
                            {
                                accounts = yodleeAccountResult.Account.Select(r => new LinkedAccountItemViewModel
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
                                    IsActive = BudgetVm.ListAccount.Contains(r.Id),
                                    ParentViewModel = this
                                }).ToList();
                            }
                        }
                        else
                        {
                            // A new budget starts with every linked account checked.
                            accounts = yodleeAccountResult.Account.Select(r => new LinkedAccountItemViewModel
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
                                IsActive = true,
                                ParentViewModel = this
                            }).ToList();
                        }


                        // Assigning through the property fills TotalSelectedAccounts and runs the
                        // account validation once.
                        Accounts = new ObservableCollection<LinkedAccountItemViewModel>(accounts);


                    }
                }
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert(string.Empty, ex.Message, "Close");
                return;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty,
                           "Could not process your request at the moment",
                           "Close");
                return;
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// True unchecks every real category and leaves the "All" item as it is; false unchecks the
        /// first item, which is "All" after LoadData. First() throws if Categories is empty.
        /// </summary>
        public void SelectAllCategories(bool value)
        {
            if (value)
            {
                foreach (var category in Categories)
                {
                    if (category.Id != -1)
                    {
                        category.IsActive = false;
                    }
                }
            }
            else
            {
                Categories.First().IsActive = false;
            }
        }

        public async Task RefreshSelectedAccountsCount(List<LinkedAccountItemViewModel> accounts)
        {
            // The label counts active items in the list passed in, for example "2 account(s)
            // selected".
            TotalSelectedAccounts = $"{accounts.Where(account => account.IsActive).Count()} account(s) selected";
            await ValidateSelectedAccountsCount();
        }

        public async Task RefreshSelectedCategoriesCount(List<CategoryItemViewModel> categories)
        {
            // The "All" item is found here by its text, not by its -1 id.
            bool selectedAllCategories = categories.Any(category => category.Category == "All" && category.IsActive);
            // With "All" checked the label ignores individual flags; otherwise it counts active
            // items, including the marker, as "3 categorie(s) selected".
            TotalSelectedCategories = selectedAllCategories ? "All categories selected" : $"{categories.Where(category => category.IsActive).Count()} categorie(s) selected";
            await ValidateSelectedCategoriesCount();
        }

        public async Task<bool> ValidateSelectedAccountsCount()
        {
            // Counts active items in the current Accounts, not in a list passed in; on zero the
            // user is prompted and false is returned.
            if (Accounts.Where(account => account.IsActive).Count() == 0)
            {
                await DialogService.ShowMessage(App.AppName, "Please select at-least 1 account to continue", "Close");
                return false;
            }
            return true;
        }

        public async Task<bool> ValidateSelectedCategoriesCount()
        {
            // The "All" marker counts as active here, so checking only "All" passes, and Save
            // expands it into every real category.
            if (Categories.Where(category => category.IsActive).Count() == 0)
            {
                await DialogService.ShowMessage(App.AppName, "Please select at-least 1 category to continue", "Close");
                return false;
            }
            return true;
        }
        #endregion


    }
}
