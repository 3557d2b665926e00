/*
 * Unlocks the app with a four-digit PIN. Each time Pin is set, CheckPin runs. A wrong PIN uses up
 * one attempt, and once attempts run out the user is sent to email login. A correct PIN refreshes
 * the token and logs in again in the background with the stored account credentials, storing the
 * new tokens and subscription data. On success the screen either closes, when Prepare was given
 * true, or clears the stack and opens the dashboard. Network errors are shown as alerts, and the
 * loading indicator is hidden on every exit path.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.CommandResults;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;

namespace BrareRix.ViewModels
{
    public class LoginWithPinViewModel : BaseWithObjectViewModel<bool>
    {
        readonly IPlatformService PlatformService;
        readonly ICacheService CacheService;
        readonly IAccountRepository AccountRepository;
        /// <summary>
        /// Set in Prepare. It decides whether a successful login closes this screen or replaces the
        /// whole navigation stack.
        /// </summary>
        bool IsTopOfStack;
        /// <summary>
        /// Counts down on each wrong PIN. The shown count is one higher than this value, so a
        /// fourth wrong PIN is the one that sends the user to email login.
        /// </summary>
        int AttemptsLeft = 3;

        #region Constructor

        public LoginWithPinViewModel(IMvxNavigationService navigationService,
                                    IDialogService dialogService,
                                    IPlatformService platformService,
                                    ICacheService cacheService,
                                    IAccountRepository accountRepository)
                                    : base(navigationService, dialogService)
        {
            PlatformService = platformService;
            CacheService = cacheService;
            AccountRepository = accountRepository;
        }

        #endregion


        #region Overrides

        public override void Prepare(bool isTopOfStack = false)
        {
            base.Prepare();
            IsTopOfStack = isTopOfStack;
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        /// <summary>
        /// An empty access token is treated as an expired session, and the alert is awaited before
        /// the base call runs.
        /// </summary>
        public override async void ViewAppeared()
        {
            if (string.IsNullOrEmpty(AppSettings.AccessToken))
            {
                await DisplayAlert("", "Your session is expired. Please enter pin again", "OK");
            }
            base.ViewAppeared();
        }

        #endregion


        #region Properties

        string mPin;
        public string Pin
        {
            get { return mPin; }
            set
            {
                SetProperty(ref mPin, value);
                // CheckPin also resets Pin to empty, which runs the setter again. The empty value
                // fails the length test, so that nested call does nothing.
                CheckPin();
            }
        }

        #endregion


        #region ViewEvents

        public IMvxAsyncCommand SigninWithEmailCommand => new MvxAsyncCommand(SigninWithEmail);

        async Task SigninWithEmail()
        {
            // The flag is set on the shared cache service before navigation, so it is already set
            // when the email login opens.
            CacheService.CanBackToEnterPin = true;
            await NavigationService.Navigate<LoginViewModel>();
        }

        #endregion


        #region PrivateMethods

        /// <summary>
        /// This is async void, so exceptions other than NoInternetException are not caught here and
        /// are not seen by the setter that called it.
        /// </summary>
        async void CheckPin()
        {
            try
            {
                // Nothing happens until exactly four characters have been entered.
                if (Pin.Length == 4)
                {
                    if (!AppSettings.LoginPin(AppSettings.YodleeAccount, Pin))
                    {
                        if (AttemptsLeft > 0)
                        {
                            AttemptsLeft--;
                            Pin = string.Empty;

                            // For example, the first wrong PIN leaves 2 and shows "3 attempts
                            // left". The third leaves 0 and shows "1 attempt left" with the hint
                            // to use email.
                            var msg = AttemptsLeft == 0 ? $"Incorrect PIN \n\n1 attempt left \n\nLogin with email to change PIN" : $"Incorrect PIN \n\n{AttemptsLeft + 1} attempts left";

                            await DisplayAlert("Error", msg , "Close");
                        }
                        else
                        {
                            // This branch is reached only on a wrong PIN entered when AttemptsLeft
                            // is already 0.
                            await DisplayAlert("Error", "You've exceeded incorrect attempts \n\nLogin with email to continue", "Close");
                            await this.ClearStackAndNavigateToPage<LoginViewModel>();
                        }
                    }
                    else
                    {
                        // The keyboard is dismissed and loading is shown before the background
                        // work starts.
                        PlatformService.DismissKeyboard();
                        ShowLoading();

                        // Both paths below call Login the same way and store its results, whether
                        // or not RefreshToken returns true.
                        var isLogged = await Task.Run(async () =>
                        {
                            try
                            {
                                // If the repository is not a BaseRepository, the cast throws, and
                                // the general catch below turns that into false.
                                if (await ((BaseRepository)AccountRepository).RefreshToken())
                                {
                                    var updateResult = await AccountRepository.Login(AppSettings.YodleeAccount, AppSettings.YodleePassword, LoginAction.UpdatePlatformAndLogin);
                                    if (updateResult.IsSuccess)
                                    {
                                        AppSettings.AccessToken = updateResult.Authentication.AccessToken;
                                        AppSettings.RefreshToken = updateResult.Authentication.RefreshToken;
                                        if (updateResult.Subscription != null)
                                        {
                                            AppSettings.UpdateSubscription(updateResult.Authentication.UserId, updateResult.Subscription);
                                        }
                                        AppSettings.UpdateScheme(updateResult.SubscriptionScheme);
                                        return true;
                                    }
                                    return false;
                                }

                                var loginResult = await AccountRepository.Login(AppSettings.YodleeAccount, AppSettings.YodleePassword, LoginAction.UpdatePlatformAndLogin);
                                if (loginResult.IsSuccess)
                                {
                                    AppSettings.AccessToken = loginResult.Authentication.AccessToken;
                                    AppSettings.RefreshToken = loginResult.Authentication.RefreshToken;
                                    if (loginResult.Subscription != null)
                                    {
                                        AppSettings.UpdateSubscription(loginResult.Authentication.UserId, loginResult.Subscription);
                                    }
                                    AppSettings.UpdateScheme(loginResult.SubscriptionScheme);
                                    return true;
                                }
                                return false;
                            }
                            catch (NoInternetException ex)
                            {
                                // A network failure is rethrown with the same message so that the
                                // outer catch can show it. Any other exception becomes a plain
                                // false result.
                                throw new NoInternetException(ex.Message);
                            }
                            catch (Exception)
                            {
                                return false;
                            }
                            finally
                            {
                                // The entered PIN is cleared after every login attempt, whether it
                                // succeeded, failed or threw.
                                Pin = string.Empty;
                            }
                        });
                        HideLoading();
                        if (isLogged)
                        {
                            AppManager.Instance.TrackEvent("Login with pin", null);

                            if (IsTopOfStack)
                            {
                                // When this screen was pushed on top of an existing stack, it only
                                // closes itself.
                                await CloseCommand.ExecuteAsync();
                            }
                            else
                            {
                                await this.ClearStackAndNavigateToPage<DashBoardViewModel>();
                            }
                        }
                        else
                        {
                            // This covers a failed login and any non-network exception from the
                            // background work.
                            await DisplayAlert("", "Unable login at this time. Please try again", "OK");
                        }
                    }
                }
            }
            catch (NoInternetException ex)
            {
                await DisplayAlert("", ex.Message, "Close");
            }
            finally
            {
                // Also runs when a NoInternetException skips the HideLoading call above, so the
                // loading indicator is never left on screen.
                HideLoading();
            }
        }

        #endregion
    }
}
