/*
 * Drives the sign-in screen: it validates the entered email and password, calls the account
 * repository to log in or register, and routes the user by what is stored in AppSettings. Signin
 * and Register both pass a successful LoginResponse to HandleLogin. HandleLogin saves
 * subscription, scheme and credentials, then takes either the stored-user path or
 * HandleNewOrFirstLogin. Every route ends at the dashboard, the PIN entry page or the PIN setup
 * page, with the back stack cleared. The CanBack flag, read once in Initialize, decides whether an
 * existing PIN sends the user straight to the dashboard.
 */
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using System;
using BrareRix.Models;
using BrareRix.Infrastructure;
using BrareRix.Repositories;
using BrareRix.Helper;
using Xamarin.Forms;
using System.Collections.Generic;
using BrareRix.CommandResults;
using BrareRix.Commands;
using Xamarin.Essentials;
using BrareRix.Services;
using Device = Xamarin.Forms.Device;

namespace BrareRix.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly IAccountRepository AccountRepository;
        private readonly IYodleeRepository ServiceRepository;
        private readonly ICacheService CacheService;

        private Color mAppColor;
        private string mEmail;
        private string mPassword;
        private bool mCanBack;

        public LoginViewModel(IMvxNavigationService navigationService, IDialogService dialogService, IAccountRepository accountRepository, ICacheService cacheService, IYodleeRepository serviceRepository) : base(navigationService, dialogService)
        {
            AccountRepository = accountRepository;
            CacheService = cacheService;
            ServiceRepository = serviceRepository;
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override async Task Initialize()
        {
            // The flag is read and then reset at once, so only this Initialize sees true; a later
            // instance starts with CanBack false unless the cache service is set again.
            CanBack = CacheService.CanBackToEnterPin;
            CacheService.CanBackToEnterPin = false;
            await base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // AppColor is reloaded on each appearance, so a colour changed in AppConfiguration
            // while the page is hidden shows when it returns.
            AppColor = Color.FromHex(AppConfiguration.Instance.AppColor);
        }

        public Color AppColor
        {
            get { return mAppColor; }
            set { SetProperty(ref mAppColor, value); }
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

        /// <summary>
        /// Used to nagivate back to enter PIN screen
        /// </summary>
        public bool CanBack
        {
            get { return mCanBack; }
            set { SetProperty(ref mCanBack, value); }
        }

        public IMvxAsyncCommand SigninCommand
        {
            get
            {
                // A new MvxAsyncCommand is built on every read and wraps the Task-returning
                // Signin, unlike Register and ForgetPassword, which are plain MvxCommand actions.
                return new MvxAsyncCommand(Signin);
            }
        }

        private async Task Signin()
        {
            try
            {
                // Validation runs before ShowLoading, but the finally block still runs on these
                // early returns, so an empty password also clears the typed email.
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

                // The first attempt uses LoginAction.NoAction; the ActionResult in the reply
                // decides whether a second call is made.
                LoginResponse result = await AccountRepository.Login(Email, Password, LoginAction.NoAction);
                if (result.IsSuccess)
                {
                    await HandleLogin(result);
                    return;
                }
                else
                {
                    // Loading is hidden before any dialog on this path and shown again only around
                    // the retry call.
                    HideLoading();
                    // When the server answers UpdatePlatformAndLogin, sign-in retries at once with
                    // that action and no prompt. Register asks for confirmation first.
                    if (result.ActionResult.Equals(LoginAction.UpdatePlatformAndLogin))
                    {
                        ShowLoading();
                        var updateResult = await AccountRepository.Login(Email, Password, LoginAction.UpdatePlatformAndLogin);
                        if (!updateResult.IsSuccess)
                        {
                            await DisplayErrors(updateResult.Errors);
                            return;
                        }

                        await HandleLogin(updateResult);
                        return;
                    }
                    await DisplayErrors(result.Errors);
                }
            }
            catch (NoInternetException e)
            {
                // A NoInternetException shows its own message with an empty title; any other
                // exception goes to App Center Crashes with a generic alert.
                await DisplayAlert("", e.Message, "Close");
                return;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(App.AppName, "Unable to Sign in at the moment, please retry", "Close");
            }
            finally
            {
                // Credentials are wiped on every exit, including success, validation failure and
                // errors; HandleLogin has already used them by the time this runs.
                Email = string.Empty;
                Password = string.Empty;
                HideLoading();
            }
        }

        public IMvxCommand RegisterCommand
        {
            get
            {
                // A new MvxCommand is built per read; Register is async void, so its try/catch is
                // the only place its exceptions are handled.
                return new MvxCommand(Register);
            }
        }

        private async void Register()
        {
            try
            {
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

                // Registration sends the runtime platform name and stored DeviceId with the
                // credentials. It then logs in with the same Email and Password, which must still
                // be set at that point.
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
                    HideLoading();
                    await DisplayErrors(registerResult.Errors);
                    return;
                }

                var result = await AccountRepository.Login(Email, Password, LoginAction.NoAction);
                // Loading is hidden before the confirmation dialog below and shown again only if
                // the user proceeds.
                HideLoading();
                if (!result.IsSuccess)
                {
                    if (result.ActionResult.Equals(LoginAction.UpdatePlatformAndLogin))
                    {
                        // Errors[0] becomes the prompt text, so this branch relies on the reply
                        // carrying at least one error. Proceed retries with
                        // UpdatePlatformAndLogin; Cancel falls through to show all errors.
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
                                await HandleLogin(updateResult);
                            }
                            return;
                        }
                    }
                    await DisplayErrors(result.Errors);
                    return;
                }

                // track register
                Helper.AppManager.Instance.TrackEvent("Register", new Dictionary<string, string> {
                    {"Username", Email }
                });

                await HandleLogin(result);
            }
            catch (NoInternetException e)
            {
                await DisplayAlert("", e.Message, "Close");
                return;
            }
            catch (Exception ex)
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

        public IMvxCommand ForgetPasswordCommand
        {
            get
            {
                return new MvxCommand(ForgetPassword);
            }
        }

        private void ForgetPassword()
        {
            // Uses plain Navigate, unlike the login paths, which all go through
            // ClearStackAndNavigateToPage.
            NavigationService.Navigate<ForgetPasswordViewModel>();
        }

        public IMvxCommand OpenTermsOfServiceCommand
        {
            get { 
                return new MvxAsyncCommand(OpenTermsOfService);
            }
        }

        private async Task OpenTermsOfService()
        {
            // The tracking event is sent before the browser opens; BrowserLaunchMode.External
            // hands the URL to the system browser instead of an in-app view.
            AppManager.Instance.TrackEvent("View terms of use", null);
             
            // open url
            await Browser.OpenAsync(new Uri(AppConstants.TermsOfServiceUrl), BrowserLaunchMode.External);
        }

        private async Task HandleLogin(LoginResponse result)
        {
            try
            {
                // A null Subscription wipes any stored subscription, so a previous account's plan
                // is not kept; otherwise the subscription is saved under the authenticated UserId.
                if(result.Subscription == null)
                {
                    AppSettings.ClearSubscription();
                }
                else
                {
                    AppSettings.UpdateSubscription(result.Authentication.UserId, result.Subscription);
                }

                // These lines read Email and Password, so HandleLogin must run before anything
                // clears them; its own finally clears them afterwards.
                AppSettings.YodleeAccount = Email;
                AppSettings.YodleePassword = Password;
                AppSettings.UpdateScheme(result.SubscriptionScheme);


                // No stored UserInfo means there is nothing to compare against, so the login is
                // handled as a first one.
                if (string.IsNullOrEmpty(AppSettings.UserInfo))
                {
                    await HandleNewOrFirstLogin(result.Authentication);
                    return;
                }
                if (AppSettings.GetUserInfo() != null)
                {
                    // For the same user as the one stored, tokens are replaced but the saved
                    // UserInfo is left as it is. Routing then depends on whether a PIN exists for
                    // this email.
                    if (AppSettings.GetUserInfo().UserId.Equals(result.Authentication.UserId))
                    {
                        // track login
                        Helper.AppManager.Instance.TrackEvent("Login", null);
                        AppSettings.AccessToken = result.Authentication.AccessToken;
                        AppSettings.RefreshToken = result.Authentication.RefreshToken;
                        if (AppSettings.PinExists(Email))
                        {
                            // With CanBack set, an existing PIN skips LoginWithPin and goes
                            // straight to the dashboard.
                            if (CanBack)
                            {
                                await this.ClearStackAndNavigateToPage<DashBoardViewModel>();
                            }
                            else
                            {
                                await this.ClearStackAndNavigateToPage<LoginWithPinViewModel>();
                            }
                        }
                        else
                        {
                            await this.ClearStackAndNavigateToPage<SetPinViewModel>();
                        }
                        return;
                    }
                    else
                    {
                        // A user other than the stored one is treated as a first login, which
                        // overwrites the saved UserInfo.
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
                // Errors here are only logged, with no dialog; the finally block still clears
                // credentials and hides loading.
                Crashes.TrackError(ex);
            }
            finally
            {
                Email = string.Empty;
                Password = string.Empty;
                HideLoading();
            }
        }

        private async Task HandleNewOrFirstLogin(AuthenticationData auth)
        {
            // Both tokens and the authentication data are stored as the current UserInfo before
            // routing, so the same user's next login takes the stored-user branch of HandleLogin.
            AppSettings.AccessToken = auth.AccessToken;
            AppSettings.RefreshToken = auth.RefreshToken;
            AppSettings.SaveUserInfo(auth);
            // track login
            Helper.AppManager.Instance.TrackEvent("Login", null);

            // check for pin
            if (AppSettings.PinExists(Email))
            {
                // This routing matches the stored-user branch: with a PIN, CanBack picks the
                // dashboard over LoginWithPin.
                if (CanBack)
                {
                    await this.ClearStackAndNavigateToPage<DashBoardViewModel>();
                }
                else
                {
                    await this.ClearStackAndNavigateToPage<LoginWithPinViewModel>();
                }
            }
            else
            {
                // Without a PIN for this email, every path ends at SetPin.
                await this.ClearStackAndNavigateToPage<SetPinViewModel>();
            }
        }
    }
}
