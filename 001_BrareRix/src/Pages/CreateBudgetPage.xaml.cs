/*
 * Pushed content page for creating a budget. After its view model is set, it registers as
 * ICreateBudgetView, so the view model can open the date and frequency pickers by focusing them.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class CreateBudgetPage : BasePage<CreateBudgetViewModel>, ICreateBudgetView
    {
        public CreateBudgetPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;
        }

        public void ShowDatePicker()
        {
            datePicker.Focus();
        }

        public void ShowPicker()
        {
            frequencyPicker.Focus();
        }
    }
}
