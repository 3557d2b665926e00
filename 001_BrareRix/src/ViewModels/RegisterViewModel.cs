/*
 * Handles the registration screen. It checks that email and password are filled in, registers the
 * account with platform and device details, then logs in with the same credentials. If the server
 * answers the login with UpdatePlatformAndLogin, it retries with that action only after the user
 * confirms. Once logged in, it saves the access token and credentials, and HandleLogin routes by
 * the stored UserInfo: the same user goes to the dashboard, anyone else goes through
 * HandleNewOrFirstLogin to the PIN setup page.
 */
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.ViewModels.Base;
using System;
using Microsoft.AppCenter.Crashes;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.Helper;
using BrareRix.Commands;
using Xamarin.Forms;
using BrareRix.CommandResults;
using BrareRix.Services;
using Device = Xamarin.Forms.Device;

namespace BrareRix.ViewModels
{
    public class RegisterViewModel : BaseViewModel
    {
        private readonly IAccountRepository AccountRepository;
        private readonly IYodleeRepository ServiceRepository;

        private string mEmail;
        private string mPassword;

        public RegisterViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IAccountRepository accountRepository, IYodleeRepository serviceRepository) : base(navigationService, dialogService)
        {
            AccountRepository = accountRepository;
            ServiceRepository = serviceRepository;
        }

        /// <summary>
        /// Prepare and Initialize only defer to the base class.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        public string Email
        {
            get { return mEmail; }
            set { SetProperty(ref mEmail, value); }
        }

        public string Password
        {
            get { return mPassword; }
            set { SetProperty(ref mPassword, value); }
        }

        public IMvxCommand RegisterCommand
        {
            get
            {
                // A new MvxCommand is built on every read; Register is async void, so its own
                // catch blocks are where its exceptions end.
                return new MvxCommand(Register);
            }
        }

        private async void Register()
        {
            try
            {
                // Validation happens before ShowLoading; HideLoading in the finally block still
                // runs on these early returns.
                if (string.IsNullOrEmpty(Email))
                {
                    await DisplayAlert("Alert", "Please Enter Email.", "Ok");
                    return;
                }
                if (string.IsNullOrEmpty(Password))
                {
                    await DisplayAlert("Alert", "Please Enter Password.", "Ok");
                    return;
                }

                ShowLoading();
                var registerResult = await AccountRepository.Register(new RegisterBindingModel
                {
                    Email = Email,
                    Password = Password,
                    PlatformInformation = new Commands.PlatformInformation
                    {
                        Platform = Device.RuntimePlatform,
                        DeviceID = AppSettings.DeviceId
                    }
                });
                if (!registerResult.IsSuccess)
                {
                    // Registration errors are shown, and the login step is skipped.
                    HideLoading();
                    await DisplayErrors(registerResult.Errors);
                    return;
                }

                var result = await AccountRepository.Login(Email, Password, LoginAction.NoAction);
                // Loading is hidden before the possible confirmation dialog and shown again only
                // around the retry.
                HideLoading();
                if (!result.IsSuccess)
                {
                    if (result.ActionResult.Equals(LoginAction.UpdatePlatformAndLogin))
                    {
                        // The first error text is used as the prompt, so this branch expects at
                        // least one error; Cancel falls through to list all errors.
                        if (await DisplayAlert(App.AppName, result.Errors[0], "Proceed", "Cancel"))
                        {
                            ShowLoading();
                            var updateResult = await AccountRepository.Login(Email, Password, LoginAction.UpdatePlatformAndLogin);
                            if (!updateResult.IsSuccess)
                            {
                                await DisplayErrors(updateResult.Errors);
                            }
                            else
                            {
                                // The access token and credentials are stored here because this
                                // class's HandleLogin does not store them itself.
                                AppSettings.AccessToken = updateResult.Authentication.AccessToken;
                                AppSettings.YodleeAccount = Email;
                                AppSettings.YodleePassword = Password;
                                await HandleLogin(updateResult);
                            }
                            return;
                        }
                    }
                    await DisplayErrors(result.Errors);
                    return;
                }
                // Same storage as the retry branch, for a login that succeeded on the first try.
                AppSettings.AccessToken = result.Authentication.AccessToken;
                AppSettings.YodleeAccount = Email;
                AppSettings.YodleePassword = Password;
                await HandleLogin(result);
            }
            catch(NoInternetException e)
            {
                await DisplayAlert("", e.Message, "Close");
                return;
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Unable to process your request, please retry", "Close");
                return;
            }
            finally
            {
                HideLoading();
            }
        }

        private async Task HandleLogin(LoginResponse result)
        {
            try
            {
                // No stored UserInfo means there is nothing to compare against, so the account is
                // handled as new.
                if (string.IsNullOrEmpty(AppSettings.UserInfo))
                {
                    await HandleNewOrFirstLogin(result.Authentication);
                    return;
                }
                if (AppSettings.GetUserInfo() != null)
                {
                    // A match with the stored UserId goes directly to the dashboard; this path
                    // makes no PIN check.
                    if (AppSettings.GetUserInfo().UserId.Equals(result.Authentication.UserId))
                    {
                        await this.ClearStackAndNavigateToPage<DashBoardViewModel>();
                        return;
                    }
                    else
                    {
                        // A different user replaces the stored UserInfo through
                        // HandleNewOrFirstLogin.
                        await HandleNewOrFirstLogin(result.Authentication);
                        return;
                    }
                }
                else
                {
                    // ask for pin
                    await HandleNewOrFirstLogin(result.Authentication);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged to App Center only; no dialog is shown.
                Crashes.TrackError(ex);
            }
            finally
            {
                HideLoading();
            }
        }

        private async Task HandleNewOrFirstLogin(AuthenticationData auth)
        {
            // Tokens and UserInfo are saved before navigating, and this path always leads to
            // SetPin without checking for an existing PIN.
            AppSettings.AccessToken = auth.AccessToken;
            AppSettings.RefreshToken = auth.RefreshToken;
            AppSettings.SaveUserInfo(auth);
            await this.ClearStackAndNavigateToPage<SetPinViewModel>();
        }
    }
}
