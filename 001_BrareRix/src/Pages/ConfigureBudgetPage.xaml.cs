/*
 * Acts as the view for ConfigureBudgetViewModel. After the view model is set, the page registers
 * itself as the model's View, so the model can call back to open the account or category toggle
 * popups. Each popup is pushed with that same view model as its binding context, so its toggles
 * act on the model directly.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using BrareRix.Models;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class ConfigureBudgetPage : BasePage<ConfigureBudgetViewModel>, IConfigureBudgetView
    {


        public ConfigureBudgetPage()
        {
            this.InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            ViewModel.View = this;
        }

        /// <summary>
        /// Because this is async void, the calling view model neither waits for the popup nor sees
        /// errors from the push.
        /// </summary>
        public async void ShowAccountsDialog()
        {
            await Navigation.PushPopupAsync(new AccountTogglePopupPage { BindingContext = ViewModel });
        }


        public async void ShowCategoryDialog()
        {
            await Navigation.PushPopupAsync(new CategoryTogglePopupPage { BindingContext = ViewModel });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
