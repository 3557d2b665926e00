/*
 * Builds an expense breakdown for the chart from the repository's transactions over the date range
 * held in settings. LoadData fetches the transactions, which are grouped by currency, titles the
 * view with the number of days between AppSettings.From and To, and turns each group's Expense
 * categories into items with a color, a percent of the group total and their transactions, sorted
 * by value in descending order. Data loads on Initialize, on every "Refresh" message subscribed in
 * the constructor, and after the finance filter page returns true. ViewDestroy removes the
 * subscription, and ShowDetails opens the detail page for a tapped item.
 */
using BrareRix.CommandResults.Yodlee;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data.Items;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Syncfusion.DataSource.Extensions;
using Microsoft.AppCenter.Crashes;
using BrareRix.Repositories;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrareRix.Pages;
using Syncfusion.DataSource;
using BrareRix.Models.Financial.Mockup;
using System.Collections.ObjectModel;

namespace BrareRix.ViewModels
{
    public class ExpenseVisualisationViewModel : BaseViewModel
    {
        private readonly IYodleeRepository ServiceRepository;
        private readonly IPlatformService PlatformService;
        private readonly ICacheService CacheService;

        public ExpenseVisualisationViewModel(
            IMvxNavigationService navigationService,
            IDialogService dialogService,
            IYodleeRepository serviceRepository,
            IPlatformService platformService,
            ICacheService cacheService) : base(navigationService, dialogService)
        {
            ServiceRepository = serviceRepository;
            PlatformService = platformService;
            CacheService = cacheService;
            // The repository holds this instance, and a later-constructed instance replaces it
            // there.
            ServiceRepository.ViewModelAction = this;
            // Items take their colors from this palette by a per-group index.
            Colors = HelperClasses.ChartColors;
            // The subscriber key is the class-name string rather than this instance, and the
            // sender type is string. Unsubscribe in ViewDestroy uses the same key and message.
            MessagingCenter.Instance.Subscribe<string>(nameof(ExpenseVisualisationViewModel), "Refresh", Message_FilterChange);
        }

        public DashBoardViewModel DashBoardViewModel { get; set; }

        public IExpenseVisualisationView View { get; set; }

        public IList<Color> Colors { get; set; }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override async Task Initialize()
        {
            var navPage = Application.Current.MainPage as NavigationPage;

            if (navPage != null &&
                navPage.CurrentPage is DashBoardPage page)
            {
                DashBoardViewModel = page.ViewModel;
            }

            // Not awaited, because LoadData is async void, so Initialize can finish before the
            // data arrives.
            LoadData();

            await base.Initialize();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            MessagingCenter.Instance.Unsubscribe<string>(nameof(ExpenseVisualisationViewModel), "Refresh");
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        private bool mIsShowChart;
        public bool IsShowChart
        {
            get { return mIsShowChart; }
            set { SetProperty(ref mIsShowChart, value); }
        }

        private bool mIsNoData;
        public bool IsNoData
        {
            get { return mIsNoData; }
            set { SetProperty(ref mIsNoData, value); }
        }

        private string mTitle;
        public string Title
        {
            get { return mTitle; }
            set { SetProperty(ref mTitle, value); }
        }

        private string mTutorialMessage;
        public string TutorialMessage
        {
            get { return mTutorialMessage; }
            set { SetProperty(ref mTutorialMessage, value); }
        }

        private string mTotalExpensesText;
        public string TotalExpensesText
        {
            get { return mTotalExpensesText; }
            set { SetProperty(ref mTotalExpensesText, value); }
        }

        private ObservableCollection<ExpenseItemViewModel> mExpenses;
        public ObservableCollection<ExpenseItemViewModel> Expenses
        {
            get { return mExpenses; }
            set { SetProperty(ref mExpenses, value); }
        }

        public async void LoadData()
        {
            try
            {
                ShowLoading();

                var response = await ServiceRepository.GetTransactions();

                if (!response.IsSuccess)
                {
                    throw new Exception(response.Errors.ReturnAsString());
                }

                if (response.Transaction != null &&
                    response.Transaction.Values != null)
                {
                    // From and To must be in "yyyy-MM-dd" format, or ParseExact throws into the
                    // generic catch. The day count is truncated: a range ending 30 days after its
                    // start gives "Total spent in 30 days".
                    var from = DateTime.ParseExact(AppSettings.From, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var to = DateTime.ParseExact(AppSettings.To, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var duration = (int)(to - from).TotalDays;

                    Title = $"Total spent in {duration} days";

                    // IsNoData is true only when there are no currency groups at all; groups that
                    // contain no expenses still count as data.
                    IsNoData = response.Transaction.Values.Count() == 0;
                    IsShowChart = !IsNoData;

                    if (!IsNoData)
                    {
                        // Rebuilt on each load, and items from every currency group go into this
                        // one collection.
                        Expenses = new ObservableCollection<ExpenseItemViewModel>();

                        foreach (var item in response.Transaction)
                        {
                            var model = item.Value;

                            // No Expense entry, such as income only, yields a null Value and the
                            // currency is skipped.
                            var expense = model.Transactions.FirstOrDefault((t) => t.Key.Equals(TransactionType.Expense)).Value;

                            if (expense?.Count() > 0)
                            {
                                var symbol = PlatformService.GetCurrencySymbol(model.Currency);
                                // The color index restarts at zero for each currency group, so
                                // colors repeat across groups.
                                var colorIndex = 0;
                                var total = expense.Sum(t => t.TotalValue);

                                // Overwritten for each group that has expenses, so the last such
                                // group's total is the one displayed.
                                TotalExpensesText = $"{symbol + total.ToShortString()}";

                                foreach (var e in expense)
                                {
                                    // Percent is the item's share of its group total; for example,
                                    // 25 of a total of 100 gives 25. A zero total gives 0 and
                                    // avoids dividing by zero.
                                    Expenses.Add(new ExpenseItemViewModel
                                    {
                                        Category = e.Category,
                                        Value = e.TotalValue,
                                        Currency = symbol,
                                        Percent = (Math.Abs(total) <= 0 ? 0 :(e.TotalValue / total) * 100),
                                        ModelColor = Colors.GetColor(colorIndex),
                                        TransactionItems = e.Items.Select(i => new TransactionItemViewModel
                                        {
                                            Label = i.Label,
                                            Value = i.Value,
                                            Currency = i.Currency,
                                            Date = i.Date,
                                            CategoryId = i.CategoryId,
                                            CategorySource = i.CategorySource,
                                            TransactionId = i.Id,
                                            Container = i.Container
                                        }).ToList(),
                                        ParentViewModel = this
                                    });

                                    colorIndex++;
                                }
                            }

                            // Sorted again after every group and reassigned as a new collection,
                            // so the final order is descending by Value across all groups.
                            Expenses = Expenses.OrderByDescending(t => t.Value).ToObservableCollection();
                        }
                    }
                }
                else
                {
                    // Without transaction data, the response message picks the tutorial text:
                    // NoTransactions points to the filter, and any other message points to
                    // activating an account.
                    if (response.Message.Equals(AppConstants.NoTransactions))
                    {
                        TutorialMessage = "Looks like there are no transactions, slide the menu from the left try changing the financial filter from SETTINGS menu";
                    }
                    else
                    {
                        TutorialMessage = "Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
                    }
                    IsNoData = true;
                    IsShowChart = false;
                }
            }
            catch (NoInternetException noInternet)
            {
                // Connectivity errors show their own message and are not reported to crash
                // tracking.
                await DisplayAlert("", noInternet.Message, "Close");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // All other errors are reported and shown with a generic message.
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public async Task ShowDetails(ExpenseItemViewModel expenseItem)
        {
            // The tapped item itself is passed as the navigation parameter.
            await NavigationService.Navigate<TransactionDetailViewModel, ExpenseItemViewModel>(expenseItem);
        }

        public IMvxAsyncCommand ChangeFinanceFilterCommand => new MvxAsyncCommand(ChangeFinanceFilter);

        private async Task ChangeFinanceFilter()
        {
            // The filter page returns a bool, and a false result skips the reload.
            if (!await NavigationService.Navigate<FinanceFilterViewModel, bool>(null))
            {
                return;
            }

            LoadData();
        }

        private void Message_FilterChange(string sender)
        {
            // The message payload is ignored, and any "Refresh" message triggers a full reload.
            LoadData();
        }
    }
}
