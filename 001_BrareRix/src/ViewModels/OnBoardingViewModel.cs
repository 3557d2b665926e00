/*
 * Supplies the onboarding slides and decides where the user goes after them. Initialize builds
 * five fixed slides in order, only the last of which shows the get-started button, and then logs
 * an event. GetStarted records that onboarding is done and clears the navigation stack to PIN
 * login, PIN setup or login, based on the stored access token and PIN.
 */
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{
    public class OnBoardingViewModel : BaseViewModel
    {

        /// <summary>
        /// Created on demand by AddSlide, which adds to it in place without raising a change
        /// notification; only the Slides setter notifies.
        /// </summary>
        private List<Slide> _slides;

        public OnBoardingViewModel(IMvxNavigationService navigationService, IDialogService dialogService)
            : base(navigationService, dialogService)
        {          
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override async Task Initialize()
        {
            // Each call appends five more slides to any list that already exists.
            await LoadData();
            AppManager.Instance.TrackEvent("Navigate Onboarding");
            await base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        public List<Slide> Slides
        {
            get { return _slides; }
            set
            {
                SetProperty(ref _slides, value);
            }
        }

        public async Task LoadData()
        {
            try
            {
                AddSlide("DREAM", "Log your dreams to achieve them faster", "onboarding_dream.png", "#29abdf");
                AddSlide("CONNECT", "Connect all of your accounts\nin one easy place", "onboarding_connect.png", "#29abdf");
                AddSlide("VISUALIZE", "To understand and improve your savings", "onboarding_visualize.png", "#29abdf");
                AddSlide("BUDGET", "To make your savings simple and easy", "onboarding_accelerate.png", "#29abdf");
                // Only this final slide passes showGetStarted as true.
                AddSlide("ACHIEVE", "Yes Please!", "onboarding_achieve.png", "#29abdf", true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert("", "Looks like we are having trouble at the moment, restart the app to retry", "Close");
            }
        }

        private void AddSlide(string title, string description, string icon, string color, bool showGetStarted = false)
        {
            if (_slides == null)
                _slides = new List<Slide>();

            // Each slide is given this view model along with its text, image and color.
            _slides.Add(new Slide(title, description, icon, color, this, showGetStarted));
        }

        private void ClearSlides()
        {
            if (_slides != null)
                _slides.Clear();
        }

        public async Task GetStarted()
        {
            try
            {
                // Set before navigating, so it remains set even if a navigation below throws.
                AppSettings.OnboardingDone = true;

                // With a stored access token, the route depends on whether a PIN exists for
                // AppSettings.YodleeAccount; without a token, the user goes to login.
                if (!string.IsNullOrEmpty(AppSettings.AccessToken))
                {
                    if (AppSettings.PinExists(AppSettings.YodleeAccount))
                    {
                        await ClearStackAndNavigateToPage<LoginWithPinViewModel>();
                    }
                    else
                    {
                        await ClearStackAndNavigateToPage<SetPinViewModel>();
                    }
                }
                else
                    await ClearStackAndNavigateToPage<LoginViewModel>();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert("", "Looks like we are having trouble at the moment, restart the app to retry", "Close");
            }
        }
    }
}
