/*
 * Checks the first-run path: without onboarding the app opens five slides, the last slide's button
 * records completion and shows login, and a later start goes straight to login.
 */
using System.Threading.Tasks;
using BrareRix.Helper;
using BrareRix.Pages;
using BrareRix.ViewModels;
using Xunit;

namespace BrareRix.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task FirstRunShowsOnboardingThenLoginOnceItIsDone()
        {
            await TestApp.ToMainThread();
            AppSettings.OnboardingDone = false;
            AppSettings.AccessToken = string.Empty;

            TestApp.Start();
            var onBoarding = Assert.IsType<OnBoardingPage>(TestApp.CurrentPage);
            Assert.Equal(5, onBoarding.ViewModel.Slides.Count);

            // Index 4 is the fifth and last of the slides counted above.
            onBoarding.ViewModel.Slides[4].GetStartedCommand.Execute(null);
            Assert.True(AppSettings.OnboardingDone);
            Assert.IsType<LoginViewModel>(Assert.IsType<LoginPage>(TestApp.CurrentPage).ViewModel);

            TestApp.Start();
            Assert.IsType<LoginPage>(TestApp.CurrentPage);
        }
    }
}
