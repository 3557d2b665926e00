/*
 * Edits one dream item passed in by the caller. Prepare copies the item into editable fields,
 * Initialize starts loading the category list for the view, and the commands save, delete or
 * complete the item through the dream repository. Each of those three network actions shows
 * loading, turns a failure into an alert, and hides loading in a finally block. The caller's item
 * is changed only after a save succeeds, and each successful action closes the page with an Action
 * value that tells the caller what happened. The pickers open only while the item is not
 * completed.
 */
using Microsoft.AppCenter.Crashes;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace BrareRix.ViewModels
{
    public class EditDreamViewModel : BaseWithReturnObjectViewModel<DreamItemViewModel, Action>
    {
        #region Init

        private readonly IDreamRepository DreamRepository;
        private readonly IProfileRepository ProfileRepository;
        private readonly IYodleeRepository ServiceRepository;

        public EditDreamViewModel(
             IMvxNavigationService navigationService,
             IDialogService dialogService,
            IDreamRepository dreamRepository,
            IProfileRepository profileRepository,
            IYodleeRepository serviceRepository) : base(navigationService, dialogService)
        {
            DreamRepository = dreamRepository;
            ProfileRepository = profileRepository;
            ServiceRepository = serviceRepository;
            // Each of the three repositories gets this instance through ViewModelAction before any
            // command can use them.
            DreamRepository.ViewModelAction = this;
            ServiceRepository.ViewModelAction = this;
            ProfileRepository.ViewModelAction = this;
        }

        /// <summary>
        /// The platform view that shows the pickers and the category list; it can be null, so every
        /// call on it goes through the null-conditional operator.
        /// </summary>
        public IEditDreamView View { get; set; }

        public override void Prepare()
        {
            base.Prepare();
        }
        /// <summary>
        /// Copies the goal into the editable fields.
        /// </summary>
        public override void Prepare(DreamItemViewModel parameter)
        {
            DreamItem = parameter;
            Title = DreamItem.Title;
            CostText = DreamItem.Cost.ToString();
            Description = DreamItem.Description;
            TargetDate = DreamItem.TargetDate;
            // A completed item opens read-only, because CanEdit blocks both pickers. CanEdit has
            // no change notification of its own, so it is raised by hand on the next line; without
            // that, a bound view keeps its old value.
            CanEdit = !DreamItem.IsCompleted;
            RaisePropertyChanged(nameof(CanEdit));
        }
        public override async Task Initialize()
        {
            // LoadData is async void and is not awaited, so base initialization goes on while
            // categories are still loading. It reads DreamItem, which Prepare has already set,
            // because MvvmCross calls Prepare before Initialize.
            LoadData();
            await base.Initialize();
        }

        public bool CanEdit { get; set; } 
        private DreamItemViewModel mDreamItem;
        public DreamItemViewModel DreamItem
        {
            get { return mDreamItem; }
            set { SetProperty(ref mDreamItem, value); }
        }

        private string mTitle;
        public string Title
        {
            get { return mTitle; }
            set { SetProperty(ref mTitle, value); }
        }

        /// <summary>
        /// The parsed value of CostText, kept in step by that property's setter; Save sends and
        /// stores this number, not the text.
        /// </summary>
        private decimal Cost;
        private string mCostText;
        public string CostText
        {
            get { return mCostText; }
            set
            {
                SetProperty(ref mCostText, value);
                // The text is read under the current culture; empty, partial or non-numeric text
                // gives zero. For example, "12.50" gives 12.50 with a culture that uses "." as its
                // decimal separator. The shared item takes the cost only once Save succeeds.
                decimal.TryParse(mCostText, NumberStyles.Number, CultureInfo.CurrentCulture, out Cost);
            }
        }

        private string mDescription;
        public string Description
        {
            get { return mDescription; }
            set { SetProperty(ref mDescription, value); }
        }

        private DateTime mTargetDate = DateTime.Now;
        public DateTime TargetDate
        {
            get { return mTargetDate; }
            set
            {
                SetProperty(ref mTargetDate, value);
                // Every set also refreshes the display text as a four-digit year, two-digit month
                // and two-digit day joined by hyphens.
                TargetDateText = mTargetDate.ToString("yyyy-MM-dd");
            }
        }

        private string mTargetDateText;
        public string TargetDateText
        {
            get { return mTargetDateText; }
            set { SetProperty(ref mTargetDateText, value); }
        }

        private string mCategory;
        public string Category
        {
            get { return mCategory; }
            set
            {
                SetProperty(ref mCategory, value);
                // A null or empty category shows the placeholder word "Category" instead of blank
                // text.
                CategoryText = string.IsNullOrEmpty(mCategory) ? "Category" : mCategory;
            }
        }

        private string mCategoryText = "Category";
        public string CategoryText
        {
            get { return mCategoryText; }
            set { SetProperty(ref mCategoryText, value); }
        }

        /// <summary>
        /// Closes this page and hands action back as its result. Back uses the default NoAction,
        /// while save, delete and complete pass Edit, Delete and Complete.
        /// </summary>
        private async Task Return(Action action = Action.NoAction)
        {
            await NavigationService.Close(this, action);
        }

        #endregion

        #region Command

        public IMvxCommand ShowDatePickerCommand
        {
            // A new command object is created on each read of the property.
            get { return new MvxCommand(ShowDatePicker); }
        }
        private void ShowDatePicker()
        {
            // Both picker commands do nothing for a completed item or when no view is attached.
            if (CanEdit)
            {
                View?.ShowDatePicker();
            }
        }

        public IMvxCommand ShowPickerCommand
        {
            get { return new MvxCommand(ShowPicker); }
        }
        private void ShowPicker()
        {
            if (CanEdit)
            {
                View?.ShowPicker();
            }
        }

        public IMvxAsyncCommand BackCommand
        {
            get { return new MvxAsyncCommand(Back); }
        }
        private async Task Back()
        {
            await Return();
        }

        public IMvxAsyncCommand SaveCommand
        {
            get { return new MvxAsyncCommand(Save); }
        }
        private async Task Save()
        {
            try
            {
                ShowLoading();

                // Builds an anonymous payload from the edited fields. The date is sent as UTC in
                // the round-trip "O" format, and Cost is the decimal parsed from CostText, so text
                // that does not parse is sent as zero.
                var apiResponse = await DreamRepository.UpdateDream(new { DreamItem.Id, Description, Title, TargetDate = TargetDate.ToUniversalTime().ToString("O"), Cost, Category });
                if (apiResponse.IsSuccess)
                {
                    AppManager.Instance.TrackEvent("Edit dream");
                    // The fields are copied back into the caller's DreamItem only after the server
                    // accepts the change, so a failed save leaves it untouched.
                    DreamItem.Title = Title;
                    DreamItem.Cost = Cost;
                    DreamItem.TargetDate = TargetDate;
                    DreamItem.Description = Description;
                    DreamItem.Category = Category;
                    await Return(Action.Edit);
                }
                else
                {
                    // Shows just the first error message from the response.
                    await DisplayAlert(App.AppName, apiResponse.Errors[0], "Close");
                }
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert(string.Empty, ex.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty, "Could not process your request at the moment", "Close");
            }
            finally
            {
                // Runs on every path, including after Return has already closed the page.
                HideLoading();
            }
        }

        public IMvxAsyncCommand DeleteCommand
        {
            get { return new MvxAsyncCommand(Delete); }
        }
        private async Task Delete()
        {
            try
            {
                // The user must confirm first; answering "No" sends nothing and leaves the page
                // open.
                if (await DisplayAlert(string.Empty, "Do you want to delete " + Title + " dream", "Yes", "No"))
                {
                    ShowLoading();

                    var apiResponse = await DreamRepository.DeleteDream(DreamItem.Id);
                    if (apiResponse.IsSuccess)
                    {
                        AppManager.Instance.TrackEvent("Delete dream");
                        // The item itself is not changed here; the Delete result is all the caller
                        // receives about the removal.
                        await Return(Action.Delete);
                    }
                    else
                    {
                        await DisplayAlert(App.AppName, apiResponse.Message, "Close");
                    }
                }
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert(string.Empty, ex.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty, "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public IMvxAsyncCommand CompleteCommand
        {
            get { return new MvxAsyncCommand(Complete); }
        }
        private async Task Complete()
        {
            try
            {
                // Completion needs the item's Percent to reach 100. For example, at 75 the alert
                // reads "The dream is 75% completed" and nothing is sent.
                if (DreamItem.Percent < 100)
                {
                    await DisplayAlert(string.Empty, string.Format("The dream is {0}% completed", DreamItem.Percent), "Ok");
                    return;
                }
                ShowLoading();

                // The repository takes an array of ids, so the single id is wrapped in one.
                var apiResponse = await DreamRepository.CompleteDream(new[] { DreamItem.Id });
                if (apiResponse.IsSuccess)
                {
                    AppManager.Instance.TrackEvent("Complete dream");
                    await DisplayAlert("Hurrah!", "Congratulations on completing your dream", "Ok");
                    await Return(Action.Complete);
                }
                else
                {
                    await DisplayAlert(App.AppName, apiResponse.Message, "Close");
                }
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert(string.Empty, ex.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty, "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads the category names for the view's picker and then copies the item's category into
        /// Category.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                ShowLoading();
                var categoriesResponse = await ServiceRepository.GetCategories();
                if (categoriesResponse.IsSuccess)
                {
                    // Names are sorted with the default string ordering before they reach the
                    // view. Nothing is passed when the request fails or no view is attached.
                    View?.LoadCategories(categoriesResponse.TransactionCategory.Select(c => c.Category).OrderBy(cw => cw).ToList());
                }
                // Category is set from the item here rather than in Prepare. This line runs
                // whether or not the category request succeeded, but it is skipped if an exception
                // is thrown first, and then Category keeps its earlier value.
                Category = DreamItem.Category;
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert(string.Empty, ex.Message, "Close");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(string.Empty, "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        #endregion
    }
}
