/*
 * Root page of the signed-in app. It registers as IDashboardView, so the view model can open or
 * close the menu and read which screen is in the detail.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    /// <summary>
    /// The signed-in root: the menu is its master and the chosen screen its detail.
    /// </summary>
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Root)]
    public class DashBoardPage : BaseMasterDetailPage<DashBoardViewModel>, IDashboardView
    {
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;
        }

        public void HideMenu()
        {
            IsPresented = false;
        }

        public void ShowMenu()
        {
            IsPresented = true;
        }

        public string CurrentDetailViewModel()
        {
            // A detail wrapped in a NavigationPage answers with its visible page. The result is
            // that page's binding-context type name, e.g. "BudgetViewModel", or empty when there
            // is none.
            var page = Detail is NavigationPage navigation ? navigation.CurrentPage : Detail;
            return page?.BindingContext?.GetType().Name ?? string.Empty;
        }
    }
}
