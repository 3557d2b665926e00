/*
 * Detail page for BudgetViewModel, shown in the dashboard's detail area; its code only loads the
 * XAML.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class BudgetPage : BasePage<BudgetViewModel>
    {
        public BudgetPage()
        {
            InitializeComponent();
        }
    }
}
