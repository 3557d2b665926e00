/*
 * Base for view models that receive a TParam on navigation and can hand back a TReturn, built on
 * MvvmCross's MvxViewModel<TParam, TReturn>. It is abstract, so subclasses supply Prepare(TParam).
 * It also carries the shared plumbing: bindable loading and title state, protected IDialogService
 * wrappers, sign-out on a 401 response, and navigation that clears the stack before showing a
 * login screen.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.ViewModels.Hints;
using BrareRix.Infrastructure;
using BrareRix.Presenter;
using BrareRix.Services;

namespace BrareRix.ViewModels.Base
{
    public abstract class BaseWithReturnObjectViewModel<TParam, TReturn> : MvxViewModel<TParam, TReturn>, IViewModelAction
    {
        protected readonly IMvxNavigationService NavigationService;
        protected readonly IDialogService DialogService;
        public BaseWithReturnObjectViewModel(IMvxNavigationService navigationService, IDialogService dialogService)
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
        /// <summary>
        /// Awaits the two-button dialog and passes its bool result straight back to the caller.
        /// </summary>
        protected async Task<bool> DisplayAlert(string title, string message, string positiveText, string negativeText)
        {
            return await DialogService?.ShowMessage(title, message, positiveText, negativeText);
        }
        protected async Task<string> ShowMultipleSelection(string title, string[] options)
        {
            return await DialogService?.ShowMultipleSelection(title, options);
        }
        /// <summary>
        /// Shows all errors in one message, separated by newlines, with no title.
        /// </summary>
        protected async Task DisplayErrors(List<string> errors)
        {
            await DialogService?.ShowMessage("", string.Join(System.Environment.NewLine, errors), "OK");
        }
        /// <summary>
        /// Returns true for a 401 response after firing Logout, which runs on without being
        /// awaited. Any other status returns false and leaves state alone.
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
        /// Access and refresh tokens are emptied before navigation begins, so the login screen is
        /// reached with no stored tokens.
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
        public async void BackToPin()
        {
            Helper.AppSettings.AccessToken = string.Empty;
            await ClearStackAndNavigateToPage<LoginWithPinViewModel>();
        }
        /// <summary>
        /// Asks the navigation service to pop back to the TViewModel page using an
        /// MvxPopPresentationHint.
        /// </summary>
        protected void PopToPage<TViewModel>() where TViewModel : MvxViewModel
        {
            var hint = new MvxPopPresentationHint(typeof(TViewModel), false);
            NavigationService.ChangePresentation(hint);
        }
        /// <summary>
        /// The single bundle entry ClearStackAndShowPage rides along with the navigation request.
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
        /// Closes this instance through the navigation service and passes no TReturn result.
        /// </summary>
        protected async Task ClosePage()
        {
            await NavigationService.Close(this);
        }
    }
    
}
