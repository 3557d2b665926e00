/*
 * Backs the create/edit budget form. Prepare takes a BudgetVm, sets the title and mode flags, and
 * in edit mode copies its name, start date, threshold and frequency into bindable properties.
 * Initialize then calls LoadData, which sets those values again. Cost text is parsed into the
 * private integer Cost, which validation reads. Continuing validates the input, writes it back
 * into the same BudgetVm and navigates with it to ConfigureBudgetViewModel; Delete removes the
 * budget through the repository and returns to BudgetViewModel.
 */
using Microsoft.AppCenter.Crashes;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
	public class CreateBudgetViewModel : BaseWithObjectViewModel<BudgetVm>
	{
		readonly IBudgetRepository BudgetRepository;
		private BudgetVm BudgetVm;

		public ICreateBudgetView View
		{
			get;
			set;
		}
		
		public CreateBudgetViewModel(IBudgetRepository budgetRepository,
									 IMvxNavigationService navigationService,
									 IDialogService dialogService) : base(navigationService, dialogService)
		{
			this.BudgetRepository = budgetRepository;
		}

		bool isFistLoad = false;
		public override void Prepare()
		{
			base.Prepare();
		}

		public override async Task Initialize()
		{
			LoadData();
			await base.Initialize();
		}

		public override void Prepare(BudgetVm parameter)
		{
			BudgetVm = parameter;

			Title = BudgetVm.Action == ModelAction.Add ? "Create Budget" : "Edit Budget";

			if (BudgetVm.Action == ModelAction.Edit)
			{
				StartDate = BudgetVm.Statistics.StartDate;
				StartDateText = BudgetVm.Statistics.StartDate.ToString("yyyy-MM-dd");
				// Setting CostValue sets CostText, whose setter fills Cost: a threshold of 149.6
				// becomes 150, CostText "150" and Cost 150.
				CostValue = Convert.ToInt32(BudgetVm.Statistics.ThresholdValue);
				Name = BudgetVm.Name;
				// The stored label "Forthnightly" is shown as "Fortnightly", so the frequency
				// selection matches that spelling.
				Frequency = BudgetVm.Statistics.DurationLabel.Replace("Forthnightly", "Fortnightly");
			}
			IsAdding = BudgetVm.Action == ModelAction.Add;
			IsEditing = BudgetVm.Action == ModelAction.Edit;
		}

		string mTitle = "Create Budget";
		public string Title
		{
			get { return mTitle; }
			set { SetProperty(ref mTitle, value); }
		}

		DateTime mStartDate = DateTime.Now;
		public DateTime StartDate
		{
			get { return mStartDate; }
			set
			{
				SetProperty(ref mStartDate, value);
				// Keeps the displayed text in the yyyy-MM-dd format whenever the date changes.
				StartDateText = mStartDate.ToString("yyyy-MM-dd");
			}
		}

		string mStartDateText = DateTime.Now.ToString("yyyy-MM-dd");
		public string StartDateText
		{
			get { return mStartDateText; }
			set
			{
				SetProperty(ref mStartDateText, value);
			}
		}

		int Cost;
		string mCostText;
		public string CostText
		{
			get { return mCostText; }
			set
			{
				SetProperty(ref mCostText, value);
				int parsedCost;
				// AllowThousands with the invariant culture turns "1,200" into 1200. Empty text, a
				// decimal such as "12.5", a minus sign or a value past int range gives 0, which
				// GoToConfigureOptions rejects.
				Cost = !string.IsNullOrEmpty(mCostText) && int.TryParse(mCostText, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedCost) ? parsedCost : 0;
			}
		}

		double mCostValue;
		public double CostValue
		{ 
			get { return mCostValue; }
			set 
			{ 
				SetProperty(ref mCostValue, value);
				// Convert.ToInt32 rounds half to even, so 2.5 shows as "2" and 3.5 as "4".
				CostText = Convert.ToInt32(value).ToString();
			}
		}

		string mFrequency = "Monthly";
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

		bool mIsAdding;
		public bool IsAdding
		{
			get { return mIsAdding; }
			set
			{
				SetProperty(ref mIsAdding, value);
			}
		}

		bool mIsEditing;
		public bool IsEditing
		{
			get { return mIsEditing; }
			set
			{
				SetProperty(ref mIsEditing, value);
			}
		}

		public IMvxCommand ShowDatePickerCommand
		{
			get
			{
				// Each read of the property builds a new command object.
				return new MvxCommand(ShowDatePicker);
			}
		}

		private void ShowDatePicker()
		{
			View?.ShowDatePicker();
		}
		public IMvxAsyncCommand DeleteCommand
		{
			get
			{
				return new MvxAsyncCommand(Delete);
			}
		}

		async Task Delete()
		{
			try
			{
				ShowLoading();
				// Uses the Id of the BudgetVm received in Prepare.
				var response = await BudgetRepository.DeleteBudget(BudgetVm.Id);
				if (response.IsSuccess)
				{
					PopToPage<BudgetViewModel>();
					// Sends a message keyed by the BudgetViewModel type name so subscribers can
					// react to the deletion.
					MessagingCenter.Send("BudgetViewModel", nameof(BudgetViewModel));
				}
				else
				{
					await DisplayAlert("", string.Join(Environment.NewLine, response.Errors), "Close");
				}
			}
			catch(NoInternetException ex)
			{
				await DisplayAlert("", ex.Message, "Close");
			}
			catch (Exception ex)
			{
				// Any other exception is reported to App Center and shown as a generic alert; the
				// finally block hides the loading indicator on every path.
				Crashes.TrackError(ex);
				await DisplayAlert("", "Could not process your request at the moment", "Close");
			}
			finally
			{
				HideLoading();
			}
		}

		public IMvxAsyncCommand GoToConfigureOptionsCommand
		{
			get
			{
				return new MvxAsyncCommand(GoToConfigureOptions);
			}
		}

		async Task GoToConfigureOptions()
		{
			if (string.IsNullOrEmpty(Name))
			{

				await DialogService.ShowMessage(App.AppName, "Please enter a budget name", "Close");
				return;
			}

			// Only names shorter than 3 characters are rejected, so a 3-character name passes.
			if(Name.Length < 3)
			{
				await DialogService.ShowMessage(App.AppName, "Please enter budget name greater than 3 characters", "Close");
				return;
			}

			// Cost is whatever CostText parsed to, which is 0 for empty or unparsable text.
			if (Cost < 1)
			{
				await DialogService.ShowMessage(App.AppName, "Please enter cost greater than 0", "Close");
				return;
			}

			// Changes the passed BudgetVm in place, so the same object reaches
			// ConfigureBudgetViewModel with the edits applied.
			BudgetVm.Name = Name;
			BudgetVm.Statistics.ThresholdValue = Cost;
			BudgetVm.Statistics.StartDate = StartDate;
			BudgetVm.Statistics.DurationLabel = Frequency;

			await NavigationService.Navigate<ConfigureBudgetViewModel, BudgetVm>(BudgetVm);
		}

		async void LoadData()
		{
			// In add mode nothing is loaded, so the defaults remain: today's date, "Monthly", and
			// an empty name and cost.
			if (BudgetVm.Action == ModelAction.Edit)
			{
				// Sets Cost directly without touching CostText; CostText was already filled
				// through CostValue in Prepare.
				Cost = Convert.ToInt32(BudgetVm.Statistics.ThresholdValue);
				Frequency = BudgetVm.Statistics.DurationLabel.Replace("Forthnightly", "Fortnightly");
				// In edit mode this runs after Prepare, so these values overwrite those set there:
				// the date becomes local time.
				StartDate = BudgetVm.Statistics.StartDate.ToLocalTime();
				Name = BudgetVm.Name;

			}
		}
	}
}
