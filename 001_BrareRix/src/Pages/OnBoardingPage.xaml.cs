/*
 * Code-behind for the onboarding page, bound to OnBoardingViewModel and shown by MvvmCross as a
 * content page.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Device = Xamarin.Forms.Device;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class OnBoardingPage : BasePage<OnBoardingViewModel>
    {
        public OnBoardingPage()
        {
            InitializeComponent();
        }
    }
}
