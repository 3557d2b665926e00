/*
 * Base for view models opened with a TParam navigation parameter. It is abstract, so subclasses
 * supply the Prepare(TParam) that MvvmCross calls with that parameter. It shares the parameterless
 * base's pieces: bindable IsLoading and HeaderTitle, IDialogService wrappers, sign-out on a 401
 * and stack-clearing navigation to the login screens. Its dialog and loading helpers are
 * protected, so only subclasses can call them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.ViewModels.Hints;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Presenter;
using BrareRix.Services;

namespace BrareRix.ViewModels.Base
{
    public abstract class BaseWithObjectViewModel<TParam> : MvxViewModel<TParam>, IViewModelAction
    {
        protected readonly IMvxNavigationService NavigationService;
        protected readonly IDialogService DialogService;
        public BaseWithObjectViewModel(IMvxNavigationService navigationService, IDialogService dialogService)
        {
            NavigationService = navigationService;
            DialogService = dialogService;
        }

        private bool mIsLoading;

        public bool IsLoading
        {
            get { return mIsLoading; }
            set { SetProperty(ref mIsLoading, value); }
        }
        private string mHeaderTitle;

        public string HeaderTitle
        {
            get => mHeaderTitle;
            set => SetProperty(ref mHeaderTitle, value);
        }

        protected async Task DisplayAlert(string title, string message, string cancel)
        {
            await DialogService?.ShowMessage(title, message, cancel);
        }
        protected async Task<bool> DisplayAlert(string title, string message, string positiveText, string negativeText)
        {
            return await DialogService?.ShowMessage(title, message, positiveText, negativeText);
        }
        protected async Task<string> ShowMultipleSelection(string title, string[] options)
        {
            return await DialogService?.ShowMultipleSelection(title, options);
        }
        /// <summary>
        /// Errors are joined one per line and shown with an empty title and a single OK button.
        /// </summary>
        protected async Task DisplayErrors(List<string> errors)
        {
            await DialogService?.ShowMessage("", string.Join(System.Environment.NewLine, errors), "OK");
        }
        /// <summary>
        /// Only status 401 counts. Logout is started but not awaited, so true comes back while
        /// navigation may still be running.
        /// </summary>
        protected bool CheckIfNeedToSignin(ApiResponse response)
        {
            if (response.ResponseStatusCode == 401)
            {
                Logout();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Clears the access and refresh tokens, then replaces the stack with the login screen.
        /// Nothing else in AppSettings is touched here.
        /// </summary>
        public async void Logout()
        {
            Helper.AppSettings.AccessToken = string.Empty;
            Helper.AppSettings.RefreshToken = string.Empty;
            await ClearStackAndNavigateToPage<LoginViewModel>();
        }

        protected void ShowLoading()
        {
            IsLoading = true;
        }

        protected void HideLoading()
        {
            IsLoading = false;
        }
        /// <summary>
        /// Keeps the refresh token and clears only the access token before showing the PIN login.
        /// </summary>
        public async void BackToPin()
        {
            Helper.AppSettings.AccessToken = string.Empty;
            await ClearStackAndNavigateToPage<LoginWithPinViewModel>();
        }
        protected void PopToPage<TViewModel>() where TViewModel : MvxViewModel
        {
            var hint = new MvxPopPresentationHint(typeof(TViewModel), false);
            NavigationService.ChangePresentation(hint);
        }
        /// <summary>
        /// The bundle's one entry, ClearStackAndShowPage, travels with the navigation request as
        /// its presentation values.
        /// </summary>
        protected async Task ClearStackAndNavigateToPage<TViewModel>() where TViewModel : MvxViewModel
        {
            var clearBundle = new MvxBundle(new Dictionary<string, string>
        {
            {"ClearStackAndShowPage", ""}
        });
            await NavigationService.Navigate<TViewModel>(clearBundle);
        }
        public IMvxAsyncCommand CloseCommand
        {
            get { return new MvxAsyncCommand(ClosePage); }
        }
        /// <summary>
        /// Closes this instance through the navigation service. CloseCommand wraps this method anew
        /// on each read.
        /// </summary>
        protected async Task ClosePage()
        {
            await NavigationService.Close(this);
        }
    }
}
