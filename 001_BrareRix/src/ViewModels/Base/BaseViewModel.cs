/*
 * Base view model for screens opened without a navigation parameter. It holds bindable IsLoading
 * and HeaderTitle, wraps IDialogService calls for alerts, choices and error lists, and navigates
 * through the injected IMvxNavigationService. The sign-out paths clear stored tokens in
 * Helper.AppSettings before replacing the navigation stack with a login screen.
 * CheckIfNeedToSignin lets subclasses send any 401 API response down that path.
 */
using System;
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
    public class BaseViewModel : MvxViewModel, IViewModelAction
    {
        protected readonly IMvxNavigationService NavigationService;
        protected readonly IDialogService DialogService;
        public BaseViewModel(IMvxNavigationService navigationService, IDialogService dialogService)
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
        public void CloseMasterPage()
        {
            // Hands MvvmCross's presenter a CloseMasterDetailPageHint that carries this view model
            // as its target.
            ChangePresentation(new CloseMasterDetailPageHint { ViewModel = this });
        }

        public async Task DisplayAlert(string title, string message, string cancel)
        {
            await DialogService?.ShowMessage(title, message, cancel);
        }

        public async Task<bool> DisplayAlert(string title, string message, string positiveText, string negativeText)
        {
            return await DialogService?.ShowMessage(title, message, positiveText, negativeText);
        }

        public async Task<string> ShowMultipleSelection(string title, string[] options)
        {
            return await DialogService?.ShowMultipleSelection(title, options);
        }

        public async Task DisplayErrors(List<string> errors)
        {
            // Joins the messages one per line, so ["Name required", "Bad date"] becomes two lines.
            // They are shown under App.AppName with a single OK button.
            await DialogService?.ShowMessage(App.AppName, string.Join(Environment.NewLine, errors), "OK");
        }

        public void ShowLoading()
        {
            IsLoading = true;
        }

        public void HideLoading()
        {
            IsLoading = false;
        }

        /// <summary>
        /// Returns true only for status 401, after starting Logout. Logout is async void, so it
        /// returns at its first await, and the caller gets true while navigation may still be under
        /// way.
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
        /// Tokens and subscription are cleared before navigation starts, so the login screen opens
        /// with them already empty.
        /// </summary>
        public async void Logout()
        {
            Helper.AppSettings.AccessToken = string.Empty;
            Helper.AppSettings.RefreshToken = string.Empty;
            Helper.AppSettings.ClearSubscription();
            await ClearStackAndNavigateToPage<LoginViewModel>();
        }
        /// <summary>
        /// Clears only the access token, keeping the refresh token, then shows the PIN login on a
        /// cleared stack.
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
        /// Sends a bundle holding the single entry ClearStackAndShowPage with the navigation
        /// request, as presentation values for the new page.
        /// </summary>
        protected async Task ClearStackAndNavigateToPage<TViewModel>() where TViewModel : MvxViewModel
        {
            var clearBundle = new MvxBundle(new Dictionary<string, string>
        {
            {"ClearStackAndShowPage", ""}
        });
            await NavigationService.Navigate<TViewModel>(clearBundle);
        }
        /// <summary>
        /// Each read builds a new command wrapping ClosePage, which closes this view model through
        /// the navigation service.
        /// </summary>
        public IMvxAsyncCommand CloseCommand
        {
            get { return new MvxAsyncCommand(ClosePage); }
        }
        protected async Task ClosePage()
        {
            await NavigationService.Close(this);
        }
    }
}
