/*
 * Collects a PIN twice and validates it in order: both fields present, each at least 4 characters,
 * then the two equal. The first failing check shows an alert and stops. On success it tracks an
 * event, saves the PIN under AppSettings.YodleeAccount and clears the stack to the dashboard.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;

namespace BrareRix.ViewModels
{
	public class SetPinViewModel : BaseViewModel
	{
		private readonly IAccountRepository AccountRepository;

		public SetPinViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IAccountRepository accountRepository) : base(navigationService, dialogService)
		{
			AccountRepository = accountRepository;
		}

		public override void Prepare()
		{
			base.Prepare();
		}

		public override Task Initialize()
		{
			return base.Initialize();
		}

		private string mPin;
		public string Pin
		{
			get { return mPin; }
			set { SetProperty(ref mPin, value); }
		}

		private string mConfirmPin;
		public string ConfirmPin
		{
			get { return mConfirmPin; }
			set { SetProperty(ref mConfirmPin, value); }
		}

		public IMvxAsyncCommand SaveCommand
		{
			get
			{
				return new MvxAsyncCommand(Save);
			}
		}

		private async Task Save()
		{
			// Whitespace-only input counts as empty here, so a value such as "    " is rejected
			// before the length checks.
			if (string.IsNullOrWhiteSpace(Pin))
			{
				await DisplayAlert("Error", "Pin is required", "Close");
				return;
			}
			if (string.IsNullOrWhiteSpace(ConfirmPin))
			{
				await DisplayAlert("Error", "Confirm pin", "Close");
				return;
			}

			// Only a minimum length is enforced, so "12345" entered in both fields passes every
			// check.
			if (Pin.Length < 4)
			{
				await DisplayAlert("Error", "Please enter a 4 digit Pin", "Close");
				return;
			}

			if (ConfirmPin.Length < 4)
			{
				await DisplayAlert("Error", "Please confirm with a 4 digit Pin", "Close");
				return;
			}

			// string.Equals is an ordinal, case-sensitive comparison: "1234" and "1234 " do not
			// match.
			if (!Pin.Equals(ConfirmPin))
			{
				await DisplayAlert("Error", "Pin do not match", "Close");
				return;
			}

			AppManager.Instance.TrackEvent("Set pin");
			// The PIN is saved before navigation starts. Save has no try/catch, so a failure here
			// ends the command before navigation.
			AppSettings.SavePin(AppSettings.YodleeAccount, Pin);

			await ClearStackAndNavigateToPage<DashBoardViewModel>();
		}
	}
}
