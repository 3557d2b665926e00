using System.Threading.Tasks;
using BrareRix.ViewModels;
using MvvmCross.Core.ViewModels;

namespace BrareRix.Models
{
    /// <summary>
    /// One onboarding page. Only the slide built with showGetStarted offers the Get Started
    /// button, whose command hands over to the parent OnBoardingViewModel.
    /// </summary>
    public class Slide
    {
        public Slide(string title, string description, string icon, string color, MvxViewModel parent, bool showGetStarted)
        {
            Title = title;
            Description = description;
            Icon = icon;
            Color = color;
            ParentViewModel = parent;
            ShowGetStarted = showGetStarted;
        }

        public string Title { get; }
        public string Description { get; }
        public string Icon { get; }
        /// <summary>
        /// Hex, e.g. "#29abdf".
        /// </summary>
        public string Color { get; }
        public MvxViewModel ParentViewModel { get; }
        public bool ShowGetStarted { get; }

        public IMvxAsyncCommand GetStartedCommand => new MvxAsyncCommand(GetStarted);

        private async Task GetStarted()
        {
            if (ParentViewModel is OnBoardingViewModel onBoarding)
            {
                await onBoarding.GetStarted();
            }
        }
    }
}
