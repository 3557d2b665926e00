/*
 * Acts as the view for ChangeTransactionCategoryViewModel. Once the view model is set, the page
 * registers itself as the model's View, so the model can fill the category picker and open it. The
 * back button runs the model's BackCommand.
 */
using MvvmCross.Forms.Views.Attributes;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class ChangeTransactionCategoryPage : BasePage<ChangeTransactionCategoryViewModel>, IChangeTransactionCategoryView
    {
        public ChangeTransactionCategoryPage()
        {
            this.InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            ViewModel.View = this;
        }

        protected override bool OnBackButtonPressed()
        {
            base.ViewModel.BackCommand.Execute();
            // Returning true stops the default back navigation, so BackCommand alone decides what
            // happens.
            return true;
        }

        public void ShowPicker()
        {
            // Giving the Picker focus opens its selection list.
            this.picker.Focus();
        }

        public void LoadCategories(List<string> categories)
        {
            this.picker.ItemsSource = categories;
        }
    }
}
