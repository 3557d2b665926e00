/*
 * Loads spending for a chosen recurrence window, groups it by category and turns it into chart
 * series for the page. Initialize keeps the dashboard's view model when the dashboard is the
 * current page, then LoadData fetches categories (unless told to skip them) and transactions
 * through the repository. It builds Expenses with totals, percentages and colours, sorts them by
 * value and calls ReloadChartByCategory. That method makes sure at least one category is active,
 * turns each active category's items into dated points and passes every series to View. LoadData
 * reads FrequencyText and the chart reads Frequency; UpdateFrequency copies Frequency into
 * FrequencyText and reloads while keeping the current categories.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using BrareRix.CommandResults;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data;
using BrareRix.ViewModels.Data.Items;
using Syncfusion.DataSource.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using CategoryItemViewModel = BrareRix.ViewModels.Data.Items.CategoryItemViewModel;
using ExpenseItemViewModel = BrareRix.ViewModels.Data.Items.ExpenseItemViewModel;

namespace BrareRix.ViewModels
{
	using MvvmCross.Core.ViewModels;
	using MvvmCross.Core.Navigation;

	public class CashflowByCategoryViewModel : BaseViewModel
	{
		private readonly IYodleeRepository ServiceRepository;
		private readonly IPlatformService PlatformService;
		private readonly ICacheService CacheService;
		private readonly IUserPreferencesRepository UserPreferencesRepository;

		public CashflowByCategoryViewModel(
			IMvxNavigationService navigationService,
			IDialogService dialogService,
			IYodleeRepository serviceRepository,
			IPlatformService platformService,
			ICacheService cacheService,
			IUserPreferencesRepository userPreferencesRepository) : base(navigationService, dialogService)
		{
			ServiceRepository = serviceRepository;
			PlatformService = platformService;
			CacheService = cacheService;
			UserPreferencesRepository = userPreferencesRepository;
			// After construction both repositories hold a reference back to this instance.
			ServiceRepository.ViewModelAction = this;
			UserPreferencesRepository.ViewModelAction = this;
			// The palette is indexed per expense through HelperClasses.GetColor(Colors, i) in
			// LoadData.
			Colors = HelperClasses.ChartColors;
		}

		/// <summary>
		/// Only set in Initialize, when the main page is a NavigationPage whose current page is a
		/// DashBoardPage; otherwise it stays null.
		/// </summary>
		public DashBoardViewModel DashBoardViewModel { get; set; }
		
		/// <summary>
		/// The last successful category fetch, sorted by name; only LoadData writes and reads it.
		/// </summary>
		private List<YodleeCategory> transactionCategories;

		/// <summary>
		/// Set from outside; LoadData waits until it is non-null, and the other calls do nothing
		/// through ?. while it is null.
		/// </summary>
		public ICashflowByCategoryView View
		{
			get;
			set;
		}

		public IList<Color> Colors
		{
			get;
			set;
		}

		public override void Prepare()
		{
			base.Prepare();
			// Writes the backing field directly, so no change notification for Frequency is raised
			// here; an empty saved setting falls back to "Monthly".
			mFrequency = string.IsNullOrEmpty(AppSettings.IncomeRecurrance)
				? "Monthly"
				: AppSettings.IncomeRecurrance;
			
			FrequencyText = mFrequency;
		}

		public override async Task Initialize()
		{
			if (App.Current.MainPage is NavigationPage navigation && navigation.CurrentPage is DashBoardPage dashBoard)
			{
				DashBoardViewModel = dashBoard.ViewModel;
			}
			
			// LoadData is async void, so Initialize does not wait for the data and base.Initialize
			// runs while the fetch is still in progress.
			LoadData();
			await base.Initialize();
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			base.ViewDestroy(viewFinishing);
			
			// Removes the "Refresh" subscription with a string payload that is keyed by this
			// class's name.
			MessagingCenter.Instance.Unsubscribe<string>(nameof(CashflowByCategoryViewModel), "Refresh");
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
		}

		private bool mIsShowChart;

		public bool IsShowChart
		{
			get { return mIsShowChart; }
			set
			{
				if (mIsShowChart == value)
					return;

				SetProperty(ref mIsShowChart, value, nameof(IsShowChart));
			}
		}

		private bool mIsNoData;

		public bool IsNoData
		{
			get { return mIsNoData; }
			set
			{
				if (mIsNoData == value)
					return;

				SetProperty(ref mIsNoData, value, nameof(IsNoData));
			}
		}

		private string mTitle;

		public string Title
		{
			get { return mTitle; }
			set
			{
				if (mTitle == value)
					return;

				SetProperty(ref mTitle, value, nameof(Title));
			}
		}

		private string mTutorialMessage;

		public string TutorialMessage
		{
			get { return mTutorialMessage; }
			set
			{
				if (mTutorialMessage == value)
					return;

				SetProperty(ref mTutorialMessage, value, nameof(TutorialMessage));
			}
		}

		private string mTotalExpensesText;

		public string TotalExpensesText
		{
			get { return mTotalExpensesText; }
			set
			{
				if (mTotalExpensesText == value)
					return;

				SetProperty(ref mTotalExpensesText, value, nameof(TotalExpensesText));
			}
		}

		private string mFrequency;
		
		public string Frequency
		{
			get => mFrequency;
			set
			{
				if (mFrequency == value)
					return;

				SetProperty(ref mFrequency, value, nameof(Frequency));
			}
		}
		
		private string mFrequencyText;
		
		public string FrequencyText
		{
			get => mFrequencyText;
			set
			{
				if (mFrequencyText == value)
					return;

				SetProperty(ref mFrequencyText, value, nameof(FrequencyText));
			}
		}

		private ObservableCollection<ExpenseItemViewModel> mExpenses;

		public ObservableCollection<ExpenseItemViewModel> Expenses
		{
			get { return mExpenses; }
			set
			{
				if (mExpenses == value)
					return;

				SetProperty(ref mExpenses, value, nameof(Expenses));
			}
		}

		private ObservableCollection<CategoryItemViewModel> mCategories;

		public ObservableCollection<CategoryItemViewModel> Categories
		{
			get { return mCategories; }
			set
			{
				if (mCategories == value)
					return;

				SetProperty(ref mCategories, value, nameof(Categories));
			}
		}

		private ObservableCollection<string> mSuggestionCategories;
		public ObservableCollection<string> SuggestionCategories
		{
			get { return mSuggestionCategories; }
			set
			{
				if (mSuggestionCategories == value)
					return;

				SetProperty(ref mSuggestionCategories, value, nameof(SuggestionCategories));
			}
		}

		/// <summary>
		/// Callers cannot await this method, so it handles every error itself. Passing true keeps
		/// the existing Categories and their IsActive flags and only refetches transactions.
		/// </summary>
		public async void LoadData(bool ignoreLoadCategories = false)
		{
			try
			{
				ShowLoading();
				if (!ignoreLoadCategories)
				{
					var categoryRes = await ServiceRepository.GetCategories();
					if (categoryRes.IsSuccess)
					{
						// Name order fixes the order of the suggestions and the category list,
						// which decides which category ReloadChartByCategory turns on by default.
						transactionCategories = categoryRes.TransactionCategory.OrderBy(c => c.Category).ToList();
					
						SuggestionCategories = new ObservableCollection<string>(
							transactionCategories.Select(c => c.Category));

						// Every category starts inactive; ReloadChartByCategory activates one when
						// it draws the chart.
						Categories = new ObservableCollection<CategoryItemViewModel>(transactionCategories.Select(c =>
							new CategoryItemViewModel
							{
								Id = c.Id,
								Category = c.Category,
								IsActive = false
							}));
					}
					else
					{
						// Throwing sends the repository errors to the generic catch, which logs
						// them and shows the alert.
						throw new Exception(categoryRes.Errors.ReturnAsString());
					}
				}

				// An empty FrequencyText falls back to Monthly; any other text must match an
				// IncomeRecurrance name, or Enum.Parse throws into the generic catch.
				var recurrance = (IncomeRecurrance) Enum.Parse(typeof(IncomeRecurrance), string.IsNullOrEmpty(FrequencyText) ? "Monthly" : FrequencyText);
				
				var res = await ServiceRepository.GetTransactions(recurrance);

				if (!res.IsSuccess)
				{
					throw new Exception(res.Errors.ReturnAsString());
				}

				
				if (res.Transaction != null && res.Transaction.Values != null)
				{
					var date = DateTime.Now.AddDays(-1 * recurrance.GetDays());
					// If GetDays gives 30, date is 30 days back; the second DateTime.Now is a
					// little later, so TotalDays is just over 30 and the cast truncates it to 30.
					var days = (int)(DateTime.Now - date).TotalDays;

					Title = $"Total spent in {days} days";

					// An empty result returns before Expenses is rebuilt; the finally block still
					// hides the loader.
					IsNoData = res.Transaction.Values.Count() == 0;
					IsShowChart = !IsNoData;

					if (IsNoData)
					{
						return;
					}


					// A fresh collection each load, so items from an earlier load are dropped.
					Expenses = new ObservableCollection<ExpenseItemViewModel>();
					
					foreach (var transaction in res.Transaction)
					{
						var trans = transaction.Value;
						var expenses =
							transaction.Value.Transactions.FirstOrDefault(t => t.Key.Equals(TransactionType.Expense)).Value;

						// A group with no Expense entry, such as income only, yields a null list
						// and is skipped.
						if (expenses?.Count > 0)
						{
							// A group with expenses sets TotalExpensesText again, so with several
							// such groups the last one processed wins.
							var currency = PlatformService.GetCurrencySymbol(trans.Currency);

							// The index restarts for each group, so colours restart from the first
							// palette entry in each group.
							var i = 0;
							var totalvalue = expenses.Sum(t => t.TotalValue);
							
							TotalExpensesText = $"{currency}{totalvalue.ToShortString()}";

							foreach (var exp in expenses)
							{
								// Percent is this category's share of the group total: 50 out of
								// 200 gives 25; a zero total gives 0 instead of dividing.
								Expenses.Add(new ExpenseItemViewModel
								{
									Category = exp.Category,
									Value = exp.TotalValue,
									Currency = currency,
									Percent = Math.Abs(totalvalue) <= 0 ? 0 : exp.TotalValue / totalvalue * 100,
									ModelColor = HelperClasses.GetColor(Colors, i),
									TransactionItems = exp.Items.Select(item => new TransactionItemViewModel
									{
										Label = item.Label,
										Value = item.Value,
										Currency = item.Currency,
										Date = item.Date,
										CategoryId = item.CategoryId,
										CategorySource = item.CategorySource,
										TransactionId = item.Id,
										Container = item.Container
										
									}).ToList(),
									ParentViewModel = this

								});

								i++;
							}
						}
						
						// Polls every 100 ms until View is attached, so the chart refresh further
						// down has a target.
						while (View == null)
						{
							await Task.Delay(100);
						}
					}

					// Replacing the collection sorted by value descending raises the Expenses
					// change once with the final order.
					Expenses = Expenses.OrderByDescending(t => t.Value).ToObservableCollection();

					ReloadChartByCategory();
				}
				else
				{
					// Reached when Transaction or its Values is null; the repository message
					// decides which hint is shown.
					if (res.Message.Equals(AppConstants.NoTransactions))
					{
						TutorialMessage =
							"Looks like there are no transactions, slide the menu from the left try changing the financial filter from SETTINGS menu";
					}
					else
					{
						TutorialMessage =
							"Slide the menu from the left and toggle at-least 1 account as active to discover your real saving potential";
					}

					IsNoData = true;
					IsShowChart = false;
				}
			}
			catch (NoInternetException exNoNetwork)
			{
				// Network failures show the exception's own message and are not logged.
				await DisplayAlert("", exNoNetwork.Message, "Close");
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);

				await DisplayAlert("", "Could not process your request at the moment", "Close");
			}
			finally
			{
				// Runs on the early return for empty data as well.
				HideLoading();
			}
		}

		public async Task ShowDetails(ExpenseItemViewModel expenseItem)
		{
			await NavigationService.Navigate<TransactionDetailViewModel, ExpenseItemViewModel>(expenseItem);
		}

		/// <summary>
		/// Errors here are only logged to App Center; no alert is shown.
		/// </summary>
		public void ReloadChartByCategory()
		{
			try
			{
				// With nothing active, turns on the first category by name that has an expense, or
				// else the first category in the list.
				if (Categories.Any(c => c.IsActive) == false)
				{
					var cat = Categories.FirstOrDefault(c => Expenses.Any(e => e.Category.Equals(c.Category)));
					if (cat != null)
					{
						cat.IsActive = true;
					}
					else
					{
						Categories[0].IsActive = true;
					}
				}

				var series = new List<List<DataPoint>>();

				// One series for each expense whose category is active.
				foreach (var exp in Expenses.Where(e => Categories.Any(c => c.Category.Equals(e.Category) && c.IsActive)).ToList())
				{
					// Items are grouped by their date string, parsed as yyyy-MM-dd and summed;
					// items of 10 and 5 on the same day give one point of 15, and the points are
					// ordered by date.
					series.Add(exp.TransactionItems
						.GroupBy(g => g.Date)
						.Select(i => new DataPoint(DateTime.ParseExact(i.Key, "yyyy-MM-dd",
							CultureInfo.InvariantCulture), i.Sum(su => su.Value))
						{
							Color = exp.ModelColor

						})
						.OrderBy(k => k.XValue)
						.ToList());
				}


				var recurrance = (IncomeRecurrance) Enum.Parse(typeof(IncomeRecurrance), Frequency, true);
				

				// Two transparent zero points, at the window start and at now, form an extra
				// series that spans the whole window.
				var p1 = new DataPoint(DateTime.Now, 0) {Color = Color.Transparent};
				var p2 = new DataPoint(DateTime.Now.AddDays(recurrance.GetDays() * -1), 0){Color = Color.Transparent};
				
				series.Add(new List<DataPoint>{p2, p1});
				
				
				View?.RefreshChart(series, (IncomeRecurrance) Enum.Parse(typeof(IncomeRecurrance), Frequency, true));
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Frequency holds the newly picked value; copying it lets LoadData read it while the
		/// category selection is kept.
		/// </summary>
		public void UpdateFrequency()
		{
			FrequencyText = Frequency;
			LoadData(true);
		}
		
		/// <summary>
		/// Each read builds a new command instance.
		/// </summary>
		public IMvxAsyncCommand ChangeFinanceFilterCommand
		{
			get
			{
				return new MvxAsyncCommand(() => ChangeFinanceFilter());
			}
		}

		private async Task ChangeFinanceFilter()
		{
			var result = await NavigationService.Navigate<FinanceFilterViewModel, bool>();
			// Reloads everything, categories included, only when the filter page returns true.
			if (result)
			{
				LoadData();
			}
		}

		public IMvxAsyncCommand SelectCategoriesCommand
		{
			get { return new MvxAsyncCommand(() => SelectCategories()); }
		}

		private async Task SelectCategories()
		{
			try
			{
				if (Categories.Count == 0)
				{
					await DisplayAlert(App.AppName, "No category found", "Close");
					return;
				}

				// The category dialog opens only when at least one category exists.
				View?.ShowCategoryDialog();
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
		
		public IMvxAsyncCommand SelectFrequencyCommand
		{
			get { return new MvxAsyncCommand(() => SelectFrequency()); }
		}
		
		/// <summary>
		/// Contains no await, so it runs synchronously and completes at once.
		/// </summary>
		private async Task SelectFrequency()
		{
			View?.ShowFrequencyPicker();
		}
	}
}
