using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class DreamDashboardPage : BasePage<DreamDashboardViewModel>
    {
        public DreamDashboardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Swaps the dream's priority with the one above it; the view model reloads the list when
        /// the server accepts the change.
        /// </summary>
        private async void MoveUp_Clicked(object sender, System.EventArgs e)
        {
            var item = (sender as BindableObject)?.BindingContext as DreamItemViewModel;
            var index = item == null ? -1 : ViewModel.CurrentDreams.IndexOf(item);
            if (index <= 0 || ViewModel.IsLoading)
            {
                return;
            }

            await ViewModel.UpdatePriority(index, index - 1, null);
        }
    }
}
