using System;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    /// <summary>
    /// Pushed rather than shown as a detail: every caller awaits its bool result, which needs the
    /// page to be closable.
    /// </summary>
    [MvxContentPagePresentation]
    public partial class FinanceFilterPage : BasePage<FinanceFilterViewModel>, IFinanceFilterView
    {
        public FinanceFilterPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;

            ShowLastCreditDate();
            lastCreditDatePicker.DateSelected += LastCreditDatePicker_DateSelected;
            // A toggled account can bring the server's suggested pay day.
            ViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ViewModel.LastCreditDate))
                {
                    Device.BeginInvokeOnMainThread(ShowLastCreditDate);
                }
            };
        }

        /// <summary>
        /// LastCreditDate is a date string; the picker is filled and read here, so the date goes
        /// back as yyyy-MM-dd whatever the device culture.
        /// </summary>
        private void ShowLastCreditDate()
        {
            if (DateTime.TryParse(ViewModel.LastCreditDate, out var lastCreditDate))
            {
                lastCreditDatePicker.Date = lastCreditDate;
            }
        }

        private void LastCreditDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            ViewModel.LastCreditDate = e.NewDate.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Leaving goes through ClosePageCommand so the caller gets its result.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewModel.ClosePageCommand.Execute();
            return true;
        }

        public async void ShowAccountsDialog()
        {
            await Navigation.PushPopupAsync(new AccountTogglePopupPage { BindingContext = ViewModel });
        }

        public async void CloseDialog()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
