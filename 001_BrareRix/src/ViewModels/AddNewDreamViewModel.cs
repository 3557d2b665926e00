/*
 * Backs the form for creating a dream, with a title, a cost typed as text, a target date, a
 * category and a description. Initialization starts an unawaited load of categories for the view's
 * picker. Each change of target date asks the dream repository for a suggested saving amount,
 * using the current cost and the income recurrence stored in AppSettings. Saving checks the title,
 * posts the fields to the dream repository, sets the cache's new-dream flag and navigates to the
 * dream dashboard. It shows alerts for a missing title, server errors, no connection and other
 * failures.
 */
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrareRix.Repositories;
using BrareRix.ViewModels.Base;
using BrareRix.Commands;
using System.Threading.Tasks;
using BrareRix.Helper;
using System.Globalization;
using BrareRix.Services;
using Xamarin.Forms;
using BrareRix.Pages;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;

namespace BrareRix.ViewModels
{
    public class AddNewDreamViewModel : BaseViewModel
    {
        IDreamRepository DreamRepository;
        readonly IYodleeRepository ServiceRepository;
        ICacheService CacheService;

        public DashBoardViewModel DashBoardViewModel { get; set; }
        public IAddNewDreamView View { get; set; }
        bool isFistLoad;

        public AddNewDreamViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IDreamRepository dreamRepository, IYodleeRepository serviceRepository, ICacheService cacheService)
            : base(navigationService, dialogService)
        {
            DreamRepository = dreamRepository;
            ServiceRepository = serviceRepository;
            DreamRepository.ViewModelAction = this;
            ServiceRepository.ViewModelAction = this;
            HeaderTitle = "Create Dream";
            CacheService = cacheService;
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            // DashBoardViewModel is taken from the dashboard only when that page is the current
            // page of a navigation root. Otherwise it keeps its previous value, possibly null.
            if (Application.Current.MainPage is NavigationPage navigationPage)
                if (navigationPage.CurrentPage is DashBoardPage mainPage)
                    DashBoardViewModel = mainPage.ViewModel;
            // LoadData is async void, so Initialize returns before the categories arrive.
            LoadData();
            AppManager.Instance.TrackEvent("Navigate to Add dream", null);
            return base.Initialize();
        }

        string mTitle;
        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                SetProperty(ref mTitle, value);
            }
        }

        decimal Cost;
        string mCostText;
        public string CostText
        {
            get
            {
                return mCostText;
            }
            set
            {
                SetProperty(ref mCostText, value);
                // The text is read in the device culture, so "1,250" gives 1250 where ',' groups
                // thousands and 12.5 where it is the decimal separator. Empty or unreadable text
                // gives zero. Cost is updated only through this setter and is read when the
                // suggestion is recalculated.
                decimal.TryParse(mCostText, NumberStyles.Number, CultureInfo.CurrentCulture, out Cost);
            }
        }

        string mDescription;
        public string Description
        {
            get
            {
                return mDescription;
            }
            set
            {
                SetProperty(ref mDescription, value);
            }
        }

        /// <summary>
        /// Defaults to now. Because the field is set directly and the setter does not run,
        /// TargetDateText keeps its placeholder and no suggestion is computed until a date is
        /// chosen.
        /// </summary>
        DateTime mTargetDate = DateTime.Now;
        public DateTime TargetDate
        {
            get
            {
                return mTargetDate;
            }
            set
            {
                SetProperty(ref mTargetDate, value);
                // Setting the text also recalculates the suggestion, so this line is what ties a
                // date change to a new saving figure.
                TargetDateText = mTargetDate.ToString("yyyy-MM-dd");
            }
        }

        string mSuggestedSavingsText = string.Empty;
        public string SuggestedSavingsText
        {
            get
            {
                return mSuggestedSavingsText;
            }
            set
            {
                SetProperty(ref mSuggestedSavingsText, value);
            }
        }

        string mTargetDateText = "Target Date";
        public string TargetDateText
        {
            get
            {
                return mTargetDateText;
            }
            set
            {
                SetProperty(ref mTargetDateText, value);
                // Uses the Cost parsed from CostText at this moment, so a suggestion made before
                // any cost is typed is based on zero. A later cost change has no effect until the
                // date is set again. The stored income recurrence must parse as an enum name, as
                // written by the finance filter sync, or Enum.Parse throws here.
                var result = DreamRepository.GetSuggestedSavings(new GetSuggestedSavingsCommand()
                {
                    DreamTargetDate = TargetDate,
                    DreamValue = Cost,
                    Frequency = (Models.IncomeRecurrance)Enum.Parse(typeof(Models.IncomeRecurrance), AppSettings.IncomeRecurrance)
                });
                // Formats the suggestion with a dollar sign, so a value of 50 gives "$50 per "
                // followed by the frequency's display string.
                SuggestedSavingsText = string.Format("${0} per {1}", result.Result.SuggestedSavingValue, result.Result.Frequency.GetString());
            }
        }

        string mCategory;
        public string Category
        {
            get
            {
                return mCategory;
            }
            set
            {
                SetProperty(ref mCategory, value);
                // A null or empty category shows the placeholder text instead.
                CategoryText = string.IsNullOrEmpty(mCategory) ? "Category" : mCategory;
            }
        }

        string mCategoryText = "Category";
        public string CategoryText
        {
            get
            {
                return mCategoryText;
            }
            set
            {
                SetProperty(ref mCategoryText, value);
            }
        }

        public IMvxAsyncCommand SaveCommand
        {
            get
            {
                // A new command object is built on every read of the property.
                return new MvxAsyncCommand(Save);
            }
        }

        private async Task Save()
        {
            try
            {
                // Only the title is checked. An empty cost is sent as zero and an untouched date
                // as now.
                if (string.IsNullOrEmpty(Title))
                {
                    await DisplayAlert("Alert", "Title is required", "Ok");
                    return;
                }
                ShowLoading();
                // The date is sent in UTC in round-trip format and a missing category as an empty
                // string. The user field carries the user name rather than the id.
                var requestModel = new
                {
                    Name = Title,
                    Cost = this.Cost,
                    TargetDate = TargetDate.ToUniversalTime().ToString("O"),
                    Category = string.IsNullOrEmpty(Category)?string.Empty:Category,
                    Description = Description,
                    userId = AppSettings.GetUserInfo().UserName
                };

                var actionResult = await DreamRepository.AddNewDream(requestModel);
                // Loading is hidden here before any alert, and again in finally for the paths that
                // throw.
                HideLoading();
                if (!actionResult.IsSuccess)
                {
                    // When the result calls for signing in, that handling replaces the error
                    // alert.
                    if (CheckIfNeedToSignin(actionResult))
                        return;
                    await DisplayErrors(actionResult.Errors);

                }
                else
                {
                    // Cost is logged with its default ToString, which uses the current culture.
                    AppManager.Instance.TrackEvent("Add dream", new Dictionary<string, string>() {
                    { "TargetDate",requestModel.TargetDate },
                    { "Category",requestModel.Category },
                    { "Cost",requestModel.Cost.ToString() }
                });
                    CacheService.HasNewDream = true;
                    // On Android the dashboard is pushed onto the stack, while on other platforms
                    // the stack is cleared before navigating to it.
                    if (Device.RuntimePlatform == "Android")
                        await NavigationService.Navigate<DreamDashboardViewModel>();
                    else
                        await ClearStackAndNavigateToPage<DreamDashboardViewModel>();
                }
            }
            catch (NoInternetException ex)
            {
                // A missing connection shows its own message. Any other exception is reported to
                // crash tracking and replaced by a generic alert.
                await DisplayAlert("", ex.Message, "Close");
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

        public IMvxCommand ShowDatePickerCommand
        {
            get
            {
                return new MvxCommand(ShowDatePicker);
            }
        }
        private void ShowDatePicker()
        {
            // Does nothing when no view is attached.
            View?.ShowDatePicker();
        }
        public IMvxCommand ShowPickerCommand
        {
            get
            {
                return new MvxCommand(ShowPicker);
            }
        }
        private void ShowPicker()
        {
            View?.ShowPicker();
        }

        /// <summary>
        /// Every exception is caught inside, since an async void method gives no caller a task
        /// through which a failure could be observed.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                ShowLoading();
                // Only the category names are kept, sorted and handed to the view. A failed result
                // leaves the picker as it was.
                var result = await ServiceRepository.GetCategories();

                if (result.IsSuccess)
                    View?.LoadCategories(result.TransactionCategory.Select(c => c.Category).OrderBy(cw => cw).ToList());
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
            finally
            {
                HideLoading();
            }
        }
    }
}
