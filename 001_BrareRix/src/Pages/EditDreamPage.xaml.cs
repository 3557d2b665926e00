/*
 * Pushed content page for editing a dream. Once its view model is set, it registers as
 * IEditDreamView, so the view model can fill the category picker and open the date or category
 * picker by focusing it.
 */
using System.Collections.Generic;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class EditDreamPage : BasePage<EditDreamViewModel>, IEditDreamView
    {
        public EditDreamPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;
        }

        /// <summary>
        /// Leaving goes through BackCommand so the dream dashboard gets its result.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewModel.BackCommand.Execute();
            // Returning true stops the platform's own back navigation, leaving BackCommand as the
            // only way out.
            return true;
        }

        public void LoadCategories(List<string> categories)
        {
            picker.ItemsSource = categories;
        }

        public void ShowDatePicker()
        {
            datePicker.Focus();
        }

        public void ShowPicker()
        {
            picker.Focus();
        }
    }
}
