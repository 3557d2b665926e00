/*
 * Login screen for LoginViewModel, presented as a standalone content page rather than inside the
 * master-detail page; the code-behind only loads its XAML.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class LoginPage : BasePage<LoginViewModel>
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
