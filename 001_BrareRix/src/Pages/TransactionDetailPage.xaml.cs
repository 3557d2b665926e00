/*
 * Standalone content page for TransactionDetailViewModel. Its only logic passes each change in the
 * search box text to the view model's SearchText.
 */
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using Xamarin.Forms;

namespace BrareRix.Pages
{
    [MvxContentPagePresentation]
    public partial class TransactionDetailPage : BasePage<TransactionDetailViewModel>
    {
        public TransactionDetailPage()
        {
            InitializeComponent();
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null-conditional call drops text changes that arrive before the view model is
            // set, such as the XAML's first value.
            ViewModel?.SearchText(e.NewTextValue);
        }
    }
}
