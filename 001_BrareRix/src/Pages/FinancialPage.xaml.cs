/*
 * Detail page for FinancialViewModel. It asks the view model to refresh its time period each time
 * the page appears, not only when the page is first built.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class FinancialPage : BasePage<FinancialViewModel>
    {
        public FinancialPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.RefreshTimePeriod();
        }
    }
}
