/*
 * Backs a security summary screen that has a fixed message, a privacy policy link and a continue
 * action leading to account linking. ShowContinue defaults to true and can be set from the
 * navigation bundle.
 */
using BrareRix.Helper;
using BrareRix.Services;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BrareRix.ViewModels
{
    public class SecuritySummaryViewModel : Base.BaseViewModel
    {
        public SecuritySummaryViewModel(IMvxNavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            // A missing key leaves ShowContinue true. A present value must be "true" or "false" in
            // any letter case, or bool.Parse throws a FormatException.
            if (parameters.Data.ContainsKey(AppConstants.ShowContinueKey))
            {
                ShowContinue = bool.Parse(parameters.Data[AppConstants.ShowContinueKey]);
            }

            base.InitFromBundle(parameters);
        }

        private bool mShowContinue = true;
        public bool ShowContinue
        {
            get { return mShowContinue; }
            set { SetProperty(ref mShowContinue, value); }
        }

        private string mSummary = "Keeping your information safe and secure is the most important thing to us. We use bank level security and industry standards to ensure this";
        public string Summary
        {
            get { return mSummary; }
            set { SetProperty(ref mSummary, value); }
        }


        /// <summary>
        /// Creates a new command on each read; it tracks an event and then opens the policy in the
        /// external browser.
        /// </summary>
        public IMvxAsyncCommand ShowPrivacyPolicyCommand => new MvxAsyncCommand(ShowPrivacyPolicy);

        private async Task ShowPrivacyPolicy()
        {
            AppManager.Instance.TrackEvent("View privacy policy");

            await Xamarin.Essentials.Browser.OpenAsync(new Uri(AppConstants.PrivacyPolicyUrl), Xamarin.Essentials.BrowserLaunchMode.External);
        }

        public IMvxAsyncCommand ContinueCommand => new MvxAsyncCommand(Continue);

        /// <summary>
        /// Logs the event and then pushes the account-link page on top of the current stack without
        /// clearing it.
        /// </summary>
        private async Task Continue()
        {
            AppManager.Instance.TrackEvent("Link account");

            await NavigationService.Navigate<LinkAccountViewModel>();
        }
    }
}
