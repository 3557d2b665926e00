/*
 * Pushed page for linking an account. It registers as ILinkAccountView, and the view model passes
 * it an HTML string that the web view renders directly rather than loading from a URL.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class LinkAccountPage : BasePage<LinkAccountViewModel>, ILinkAccountView
    {
        public LinkAccountPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;
        }

        public void LoadHtml(string html)
        {
            webView.Source = new HtmlWebViewSource { Html = html };
        }
    }
}
