/*
 * Page shown in the master pane, the menu, of the master-detail page. Once MvvmCross has set its
 * view model, the page hands itself to that view model as its IMenuView. The view model then shows
 * or hides the visualize and talk-to-us entries through the two Show methods.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master)]
    public partial class MenuPage : BasePage<MenuViewModel>, IMenuView
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;
        }

        public void ShowVisualizeMenu(bool isShow)
        {
            // Hiding an entry also takes it out of the layout, so it leaves no empty gap.
            visualizeMenu.IsVisible = isShow;
        }

        public void ShowTalkToUsMenu(bool isShow)
        {
            talkToUsMenu.IsVisible = isShow;
        }
    }
}
