/*
 * Shows a modal MvvmCross page whose web view loads the feedback address taken from its view
 * model.
 */
using BrareRix.Models;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;

using MvvmCross.Forms.Views.Attributes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrareRix.Pages
{
    [MvxModalPresentation]
    public partial class FeedbackModalPage : BasePage<FeedbackViewModel>
    {
        public FeedbackModalPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Set here, not in the constructor, because the view model is assigned only after
            // construction.
            webView.Source = ViewModel.FeedbackUrl;
        }
    }
}
