/*
 * Detail page for the expense chart. It registers as IExpenseVisualisationView, so the view model
 * can ask it to redraw the expense list after Expenses changes.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class ExpenseVisualisationPage : BasePage<ExpenseVisualisationViewModel>, IExpenseVisualisationView
    {
        public ExpenseVisualisationPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;
        }

        /// <summary>
        /// Rebuilds the expense list from the view model's current Expenses and keeps the binding.
        /// </summary>
        public void LoadChart()
        {
            // Clearing the source first makes the layout drop its children, so the rebinding
            // rebuilds them even when Expenses is still the same list instance.
            BindableLayout.SetItemsSource(expenses, null);
            expenses.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ExpenseVisualisationViewModel.Expenses));
        }
    }
}
