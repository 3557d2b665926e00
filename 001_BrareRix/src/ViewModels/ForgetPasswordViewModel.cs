/*
 * Sends a password-reset request for the entered email. Submit checks the field, calls the account
 * repository's ForgotPassword and shows any errors it returns. On success it tracks the event,
 * tells the user to check their mailbox, drops the stored access token and returns to a cleared
 * login page.
 */
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Infrastructure;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using System;
using BrareRix.Helper;

namespace BrareRix.ViewModels
{
    public class ForgetPasswordViewModel : BaseViewModel
    {
        private readonly IAccountRepository AccountRepository;

        private string mEmail;

        public ForgetPasswordViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IAccountRepository accountRepository) : base(navigationService, dialogService)
        {
            AccountRepository = accountRepository;
        }

        public string Email
        {
            get { return mEmail; }
            set { SetProperty(ref mEmail, value); }
        }


        public IMvxCommand SubmitCommand
        {
            get
            {
                // Each read builds a new MvxCommand around the async void Submit, so Submit's own
                // try/catch is where all its exceptions end.
                return new MvxCommand(Submit);
            }
        }

        private async void Submit()
        {
            try
            {
                if (string.IsNullOrEmpty(Email))
                {
                    await DisplayAlert("Alert", "Email is required", "Ok");
                    return;
                }
                ShowLoading();

                var result = await AccountRepository.ForgotPassword(Email);
                if (!result.IsSuccess)
                {
                    await DisplayErrors(result.Errors);
                    return;
                }

                AppManager.Instance.TrackEvent("Reset password", null);
                await DisplayAlert("Alert", "Check your mailbox and follow the steps to reset your password \n\nAllow a moment to receive the email in your mailbox (Refresh SPAM or JUNK folder just in case)." , "Ok");
                // The access token is emptied before returning to login, so the next session
                // starts with no stored token.
                AppSettings.AccessToken = string.Empty;
                await this.ClearStackAndNavigateToPage<LoginViewModel>();
            }
            catch(NoInternetException e)
            {
                // A connectivity error shows its own message; any other exception is logged to App
                // Center and replaced by a generic alert.
                await DisplayAlert("", e.Message, "Close");
                return;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Unable to request for password", "Close");
            }
            finally
            {
                // Email is cleared on every exit, including the empty-email return and a failed
                // request.
                Email = string.Empty;
                HideLoading();
            }
        }
    }
}
