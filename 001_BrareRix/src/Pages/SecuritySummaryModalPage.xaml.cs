/*
 * Presents a modal MvvmCross page for the security summary view model, with its content built
 * entirely from XAML markup.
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
    public partial class SecuritySummaryModalPage : BasePage<SecuritySummaryViewModel>
    {
        public SecuritySummaryModalPage()
        {
            InitializeComponent();
        }
    }
}
