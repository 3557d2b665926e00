/*
 * Detail page for adding a dream. Once its view model is set, it hands itself over as
 * IAddNewDreamView, so the view model can fill the category picker and open the date or category
 * picker by focusing it.
 */
using System.Collections.Generic;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class AddNewDreamPage : BasePage<AddNewDreamViewModel>, IAddNewDreamView
    {
        public AddNewDreamPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;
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
