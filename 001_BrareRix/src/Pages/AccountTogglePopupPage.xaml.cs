/*
 * Popup page whose account switches report on/off changes to the page's view model. Each switch's
 * binding-context event attaches a toggle handler, but only while the page is bound to a
 * FinanceFilterViewModel. A toggle is forwarded only when AppSettings reports that the account's
 * state differs from the new switch value. When the page closes under a ConfigureBudgetViewModel,
 * the selected-account count is recalculated instead.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrareRix.ViewModels;
using BrareRix.Helper;


namespace BrareRix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountTogglePopupPage : PopupPage
    {
        public AccountTogglePopupPage()
        {
            InitializeComponent();
        }

        void Handle_BindingContextChanged(object sender, System.EventArgs e)
        {
            var senderToggle = sender as Switch;
            if (senderToggle == null)
            {
                return;
            }

            if (!(BindingContext is FinanceFilterViewModel))
            {
                return;
            }

            // Removing the handler before adding it keeps one subscription per switch, even when
            // the binding context changes repeatedly. Otherwise, one toggle would call
            // ToggleAccountState several times.
            senderToggle.Toggled -= Handle_Toggled;
            senderToggle.Toggled += Handle_Toggled;
        }

        private async void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            var senderToggle = (Switch)sender;
            var account = (LinkedAccountItemViewModel)senderToggle.BindingContext;
            if (account != null)
            {

                // check if state is different
                if (AppSettings.AccountStateChanged(account.Id.ToString(), senderToggle.IsToggled))
                {
                    // The view model takes a YodleeAccount, so the row's fields are copied into a
                    // new one.
                    await (BindingContext as FinanceFilterViewModel).ToggleAccountState(new Models.YodleeAccount()
                    {
                        Id = account.Id,
                        AccountName = account.AccountName,
                        AccountNumber = account.AccountNumber,
                        Container = account.Container,
                        Currency = account.Currency,
                        DisplayName = account.DisplayName,
                        IsActive = account.IsActive,
                        IsAsset = account.IsAsset,
                        ProviderAccountId = account.ProviderAccountId,
                        ProviderId = account.ProviderId,
                        ProviderName = account.ProviderName,
                        Type = account.Type,
                        Value = account.Value
                    }, senderToggle.IsToggled);// account state change
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Passes a list snapshot of Accounts so the count reflects the toggles made while the
            // popup was open.
            if (BindingContext is ConfigureBudgetViewModel)
            {
                (BindingContext as ConfigureBudgetViewModel).RefreshSelectedAccountsCount((BindingContext as ConfigureBudgetViewModel).Accounts.ToList());
            }
        }
    }

}
