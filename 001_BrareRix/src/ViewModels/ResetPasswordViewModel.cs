/*
 * Takes an email as its navigation parameter and binds it along with three password fields. Submit
 * requires a non-empty CurrentPassword and stored user info, then calls ForgotPassword with the
 * stored user name. On success it tracks an event and clears the stack to the login screen.
 * Repository errors are shown through DisplayErrors, and exceptions produce alerts.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;

namespace BrareRix.ViewModels
{
	public class ResetPasswordViewModel : BaseWithObjectViewModel<string>
	{
		private readonly IAccountRepository AccountRepository;

		public ResetPasswordViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IAccountRepository accountRepository) : base(navigationService, dialogService)
		{
			AccountRepository = accountRepository;
		}

		public override void Prepare(string parameter)
		{
			// Replaces Email with whatever string the caller passed, including null.
			Email = parameter;
		}

		public override Task Initialize()
		{
			return base.Initialize();
		}


		private string mEmail;
		public string Email
		{
			get { return mEmail; }
			set { SetProperty(ref mEmail, value); }
		}

		private string mCurrentPassword;
		public string CurrentPassword
		{
			get { return mCurrentPassword; }
			set { SetProperty(ref mCurrentPassword, value); }
		}

		private string mNewPassword;
		public string NewPassword
		{
			get { return mNewPassword; }
			set { SetProperty(ref mNewPassword, value); }
		}

		private string mConfirmNewPassword;
		public string ConfirmNewPassword
		{
			get { return mConfirmNewPassword; }
			set { SetProperty(ref mConfirmNewPassword, value); }
		}

		public IMvxAsyncCommand SubmitCommand
		{
			get
			{
				return new MvxAsyncCommand(Submit);
			}
		}

		private async Task Submit()
		{
			try
			{
				// A null or empty CurrentPassword stops Submit with an alert before any loading
				// indicator or network call.
				if (string.IsNullOrEmpty(CurrentPassword))
				{
					await DisplayAlert("Alert", "Current password is required", "Ok");
					return;
				}

				if (string.IsNullOrEmpty(CurrentPassword))
				{
					await DisplayAlert("Alert", "Current password is required", "Ok");
					return;
				}

				if (string.IsNullOrEmpty(CurrentPassword))
				{
					await DisplayAlert("Alert", "Current password is required", "Ok");
					return;
				}

				// Missing stored user info throws an exception. The general catch below handles
				// it: the error goes to Crashes and the retry alert is shown.
				var userInfo = AppSettings.GetUserInfo();
				if (userInfo == null)
				{
					throw new Exception("User not logged in");
				}

				ShowLoading();
				// The argument is the UserName from AppSettings, not Email or any of the password
				// fields.
				ApiResponse responseResult = await AccountRepository.ForgotPassword(userInfo.UserName);
				HideLoading();
				if (!responseResult.IsSuccess)
				{
					await DisplayErrors(responseResult.Errors);
					return;
				}

				AppManager.Instance.TrackEvent("Reset password");
				await ClearStackAndNavigateToPage<LoginViewModel>();
			}
			catch (NoInternetException ex)
			{
				await DisplayAlert("", ex.Message, "Close");
				return;
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				await DisplayAlert(App.AppName, "Unable to process your request, please retry", "Close");
				return;
			}
			finally
			{
				// Runs on every path, including the early validation returns where loading was
				// never shown.
				HideLoading();
			}
		}
	}
}
