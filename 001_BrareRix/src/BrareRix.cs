/*
 * Declares only contracts for the rest of the program: enums for modes and choices, and interfaces
 * for views, repositories and platform services, with no method bodies. The using directives at
 * the top apply to every namespace block below, which is how a signature in one block can name
 * types from the others, such as a command or response type, or the IViewModelAction held by
 * several repositories. Repository methods take command objects or plain values and return tasks
 * of response types. View interfaces expose pickers, dialogs and chart refreshes for view models
 * to call, and service interfaces wrap device features such as the keyboard, store, URLs and
 * billing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrareRix.Behavior;
using BrareRix.Commands;
using BrareRix.CommandResults;
using BrareRix.CommandResults.Budget;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Controls;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Models.Financial.Mockup;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Repositories.Mockup;
using BrareRix.Services;
using BrareRix.ViewModels;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data;

namespace BrareRix
{
    /// <summary>
    /// Authenticate returns void, so the result of a login must reach callers through some other
    /// path than the return value.
    /// </summary>
    public interface IOAuthAuthenticationService
    {
        void Authenticate(OAuthProvider provider);
    }
}

namespace BrareRix.Infrastructure
{
    /// <summary>
    /// The explicit values do not follow declaration order: Api is 1 and iOS is 2. Casting an int,
    /// or comparing members numerically, uses these assigned numbers and not the position in the
    /// list.
    /// </summary>
    public enum RealityInfrastructureType
    {        
        Android = 0,     
        iOS = 2,
        Api = 1,
        Test = 3
    }
}
namespace BrareRix.Models.Financial.Mockup
{
    /// <summary>
    /// With no explicit values, members number from 0 in declaration order (Income 0 up to
    /// Uncategorised 3), so reordering or inserting members changes the number each name maps to.
    /// </summary>
    public enum FinancialType
    {
        Income,
        Expense,
        VirtualAccounts,
        Uncategorised
    }

    public interface IFinancialModel
    {
        string Image { get; set; }
        string Title { get; set; }
        double Value { get; set; }
        string Currency { get; set; }
        /// <summary>
        /// Type has only a getter, unlike the other members, so each implementing class decides its
        /// own category and callers cannot reassign it.
        /// </summary>
        FinancialType Type { get; }
    }
}
namespace BrareRix.Behavior
{
    public interface IForceKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}
namespace BrareRix.Models
{
    public enum ModelAction
    {
        Add,
        Edit
    }
    public enum OAuthProvider
    {
        Facebook,
        Google
    }
    /// <summary>
    /// The default value of an enum is its zero member, so an unassigned LoginAction field reads as
    /// NoAction.
    /// </summary>
    public enum LoginAction
    {
        NoAction,
        Logout,
        Login,
        UpdatePlatformAndLogin
    }
    /// <summary>
    /// default(SubscriptionStateType) is All, the zero member, so a filter left unset requests
    /// every state.
    /// </summary>
    public enum SubscriptionStateType
    {
        All,
        InActive,
        Active,
        Expired,
        Cancelled
    }
    public enum SubscriptionSourceType
    {
        GooglePlayStore,
        AppleAppStore
    }

    public enum TransactionType
    {
        Expense,
        Income
    }

    public enum IncomeRecurrance
    {
        Weekly,
        Fortnightly,
        Monthly,
        Quarterly
    }
}
namespace BrareRix.ViewModels
{
    public enum ChangeTransactionAction
    {
        Save,
        Cancel
    }

    public enum DreamOrder
    {
        Ascending,
        Descending
    }
    
    public enum DreamFilter
    {
        All,
        Completed,
        Current
    }
    /// <summary>
    /// Inside BrareRix.ViewModels, a bare "Action" resolves to this enum rather than System.Action.
    /// Delegate uses in this namespace have to write System.Action in full.
    /// </summary>
    public enum Action
    {
        NoAction,
        Edit,
        Delete,
        Complete
    }
    public interface ICashflowByCategoryView
    {
        /// <summary>
        /// The chart data is a list of lists, so callers hand over several DataPoint sequences in
        /// one call together with the recurrance value.
        /// </summary>
        void RefreshChart(List<List<DataPoint>> transactionItems, IncomeRecurrance recurrance);
        void ShowCategoryDialog();
        void ShowFrequencyPicker();
    }
    /// <summary>
    /// IAddNewDreamView and IEditDreamView declare the same three members but are distinct types,
    /// so an object implementing one cannot be passed where the other is expected.
    /// </summary>
    public interface IAddNewDreamView
    {
        void LoadCategories(List<string> categories);
        void ShowDatePicker();
        void ShowPicker();
    }
    public interface IEditDreamView
    {
        void LoadCategories(List<string> categories);
        void ShowDatePicker();
        void ShowPicker();
    }
    public interface IExpenseVisualisationView
    {
        void LoadChart();
    }
    public interface IChangeTransactionCategoryView
    {
        void LoadCategories(List<string> categories);
        void ShowPicker();
    }
    public interface IConfigureBudgetView
    {
        void ShowAccountsDialog();
        void ShowCategoryDialog();
    }
    public interface ICreateBudgetView
    {
        void ShowDatePicker();
        void ShowPicker();
    }
}
namespace BrareRix.ViewModels.Data
{
    public enum SummaryFilter
    {
        Summary,
        Spending
    }
}
namespace BrareRix.ViewModels.Base
{
    public interface IViewModelAction
    {
        void BackToPin();
    }
}
namespace BrareRix.Controls
{
    public enum ImageAlignment
    {
        Left,
        Right
    }
}

namespace BrareRix.ViewModels
{
    public interface IDashboardView
    {
        void HideMenu ();
        void ShowMenu ();
        /// <summary>
        /// Returns a string rather than a view model instance, so callers compare or look up by
        /// that text.
        /// </summary>
        string CurrentDetailViewModel();
    }

    public interface ILinkAccountView
    {
        void LoadHtml(string html);
    }

    public interface IFinanceFilterView
    {
        void ShowAccountsDialog();
        void CloseDialog();
    }
}

namespace BrareRix.Pages
{
    public interface IMenuView
    {
        void ShowVisualizeMenu (bool isShow);
        void ShowTalkToUsMenu(bool isShow);
    }
}

namespace BrareRix.Repositories
{
    public interface IAccountRepository
    {
        /// <summary>
        /// The runtime parameter defaults to null, so callers of either Login overload may leave it
        /// out.
        /// </summary>
        Task<LoginResponse> Login(string email, string password, LoginAction action, string runtime = null);

        Task<LoginResponse> Login(LoginBindingModel model, string runtime = null);

        Task<ApiResponse> Register (RegisterBindingModel model);

        Task<ApiResponse> ForgotPassword(string email);

        Task<ApiResponse> Logout();

        Task<ApiResponse> DeleteAccount();
    }

    public interface IUserPreferencesRepository
    {
        /// <summary>
        /// Settable, so the object that receives BackToPin calls can be attached after the
        /// repository is created; IViewModelAction declares no other member.
        /// </summary>
        IViewModelAction ViewModelAction { get; set; }

        Task<ApiResponse> UpdateFinancialFilter(UpdateFinancialFilterCommand command);

        Task<GetToggleAccountResponse> ToggleAccountState(ToggleAccountStateCommand command);

        Task<GetFinanceFilterResponse> GetFinanceFilter ();
    }

    public interface ISubscriptionRepository
    {
        Task<GetSubscriptionsResponse> GetSubscriptionsAsync(SubscriptionStateType state);

        Task<PurchaseSubscriptionResponse> PurchaseSubscriptionAsync(PurchaseSubscriptionCommand command);
        
        Task<ApiResponse> ExpireSubscriptionAsync();

        Task<ApiResponse> CancelSubscriptionAsync(CancelSubscriptionCommand command);

        Task<GetSubscriptionStatusResponse> CheckGoogleStatusAsync(CheckPurchaseStatusCommand command);

        Task<GetSubscriptionStatusResponse> CheckAppleStatusAsync(CheckPurchaseStatusCommand command);
    }

    public interface IBudgetRepository
    {
        /// <summary>
        /// Takes a plain object, so nothing at compile time checks the shape of the budget model
        /// passed in.
        /// </summary>
        Task<AddBudgetResponse> AddBudget(object model);

        Task<ApiResponse> UpdateBudget(object model);

        Task<BudgetsResponse> GetBudgets();

        Task<ApiResponse> DeleteBudget(string budgetId);

        Task<ApiResponse> MarkBudgetNotified(MarkBudgetNotifiedCommand command);
    }

    public interface IDreamRepository
    {
        IViewModelAction ViewModelAction { get; set; }

        Task<AddDreamResponse> AddNewDream(object model);

        Task<ApiResponse> UpdateDream(object model);

        Task<DreamsResponse> GetDreams(DreamFilter filter, DreamOrder order);

        Task<ApiResponse> ChangeDreamPriority(ChangeDreamPriorityCommand command);

        /// <summary>
        /// Takes an array of int ids, so several dreams can be completed in one call, while
        /// DeleteDream takes a single long id.
        /// </summary>
        Task<ApiResponse> CompleteDream(int[] ids);

        Task<ApiResponse> DeleteDream(long dreamId);

        Task<GetSuggestedSavingsResponse> GetSuggestedSavings(GetSuggestedSavingsCommand command);

        Task<ApiResponse> MarkDreamNotified(MarkDreamsNotifiedCommand command);
    }

    /// <summary>
    /// Internal, so unlike the other interfaces here it is visible only inside the same assembly.
    /// </summary>
    internal interface IErrorMessagesRepository
    {
        Task LogMessageAsync(string errormessage);
    }

    public interface IInfrastructureRepository
    {
        IViewModelAction ViewModelAction { get; set; }

        Task<GetCurrentAppVersionResponse> GetCurrentAppVersion(RealityInfrastructureType type);
    }

    public interface IProfileRepository
    {
        IViewModelAction ViewModelAction { get; set; }

        Task<UserResponse> GetCurrentProfile();

        Task<ApiResponse> UpdateProfile(object model);
    }

    public interface IYodleeRepository
    {
        IViewModelAction ViewModelAction { get; set; }

        Task<YodleeCobrandResponse> GetCobrand ();
   
        Task<YodleeUserResponse> GetUser ();

        Task<YodleeAccountResponse> GetAccounts ();

        Task<ApiResponse> UnlinkAccount (YodleeUnlinkAccountCommandV2 command);

        Task<YodleeTransactionResponse> GetTransactions ();

        /// <summary>
        /// The parameterless overload above takes no recurrance; this one lets the caller pass a
        /// Weekly, Fortnightly, Monthly or Quarterly value.
        /// </summary>
        Task<YodleeTransactionResponse> GetTransactions (IncomeRecurrance recurrance);

        Task<ApiResponse> UpdateTransaction (UpdateTransactionCommand command);

        Task<YodleeCategoryResponse> GetCategories();

        Task<ApiResponse> RegisterYodleeAccount();

        Task<ApiResponse> UnregisterYodleeAccount();

        Task<YodleeFastlinkResponse> GetYodleeFastlink(string locale);
    }
}
namespace BrareRix.Repositories.Mockup
{
    public interface IFinancialMockupRepository
    {
        Task <List<IFinancialModel>> GetFinancials();
    }
}
namespace BrareRix.Services
{
    public interface ICacheService
    {
        UserInfo UserInfo { get; set; }

        bool CanBackToEnterPin { get; set; }

        double AvailableAmount { get; set; }

        double SavingAmount { get; set; }

        string Currency { get; set; }
        bool HasNewDream { get; set; }
    }
    public interface IDialogService
    {
        /// <summary>
        /// Only this four-argument overload returns a bool; the other ShowMessage overloads
        /// complete without a value.
        /// </summary>
        Task<bool> ShowMessage(string title, string message, string buttonConfirmText, string buttonCancelText);

        Task<string> ShowMultipleSelection(string title, string[] options);

        Task ShowMessage(string title, string message, string buttonCloseText);

        Task ShowMessage(string message);

        Task ShowServerUnreachableMessage ();
    }

    public interface IManageSubscription
    {
        void ManageSubscriptions();
    }

    /// <summary>
    /// Interval has only a getter, so each job fixes its own period; StartJob reports its outcome
    /// as a bool through the task.
    /// </summary>
    public interface IPeriodicTask
    {
        TimeSpan Interval { get; }
        Task<bool> StartJob();
    }

    public interface IPlatformService
    {
        void DismissKeyboard();

        string GetCurrencySymbol(string currency);

        void GotoStore();

        void OpenUrl(string url);

        bool IsIphoneX();

        bool MoveTaskToBack();
    }

    public interface IAppVersion
    {
        /// <summary>
        /// A KeyValuePair is used as a pair of results, with a bool as Key and a string as Value,
        /// rather than as a dictionary entry.
        /// </summary>
        KeyValuePair<bool, string> GetCurrentVersion();
    }

    public interface IInAppBillingService
    {
        Task<List<RealitySubscriptionItemViewModel>> GetProductsAsync();
        /// <summary>
        /// As with GetCurrentVersion, the result pairs a bool Key with a Value, here the
        /// MakePurchaseResponse for the given productId and payload.
        /// </summary>
        Task<KeyValuePair<bool, MakePurchaseResponse>> MakePurchaseAsync(string productId, string payload);
    }
}
