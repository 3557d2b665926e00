/*
 * Page for SummaryViewModel, presented in the detail pane of the master-detail page, with the menu
 * in the master pane; the code-behind only loads its XAML.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class SummaryPage : BasePage<SummaryViewModel>
    {
        public SummaryPage()
        {
            InitializeComponent();
        }
    }
}
