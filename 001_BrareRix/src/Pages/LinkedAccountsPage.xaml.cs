using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class LinkedAccountsPage : BasePage<LinkedAccountsViewModel>
    {
        public LinkedAccountsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sends a switch change to the server. Toggled also fires when the binding sets the
        /// switch, so only a state that AppSettings reports as changed is sent; a refused change
        /// is switched back.
        /// </summary>
        private async void Account_Toggled(object sender, ToggledEventArgs e)
        {
            var account = (sender as BindableObject)?.BindingContext as LinkedAccountItemViewModel;
            if (account == null || ViewModel == null || !AppSettings.AccountStateChanged(account.Id.ToString(), e.Value))
            {
                return;
            }

            var accepted = await ViewModel.ToggleAccountState(new YodleeAccount
            {
                Id = account.Id,
                ProviderAccountId = account.ProviderAccountId,
                ProviderId = account.ProviderId,
                Type = account.Type,
                Container = account.Container,
                AccountNumber = account.AccountNumber,
                DisplayName = account.DisplayName,
                Value = account.Value,
                Currency = account.Currency,
                IsAsset = account.IsAsset,
                AccountName = account.AccountName,
                ProviderName = account.ProviderName,
                IsActive = account.IsActive
            }, e.Value);

            if (!accepted)
            {
                account.IsActive = !e.Value;
            }
        }
    }
}
