/*
 * Each dialog call first finds the top page through CurrentPage, then awaits the Forms alert or
 * action sheet there. The shorter ShowMessage overloads narrow down to the same DisplayAlert.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrareRix.Services
{
    /// <summary>
    /// Dialogs as Forms alerts and action sheets, raised on the page on top.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Resolved on every call, so a dialog follows the modal pages pushed or popped since this
        /// service was created.
        /// </summary>
        private static Page CurrentPage => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;

        public Task<bool> ShowMessage(string title, string message, string buttonConfirmText, string buttonCancelText)
        {
            // The task gives true when the confirm button is pressed and false for the cancel
            // button.
            return CurrentPage.DisplayAlert(title, message, buttonConfirmText, buttonCancelText);
        }

        public Task<string> ShowMultipleSelection(string title, string[] options)
        {
            // The sheet is shown with no cancel or destructive button; its task gives the text of
            // the chosen option.
            return CurrentPage.DisplayActionSheet(title, null, null, options);
        }

        public Task ShowMessage(string title, string message, string buttonCloseText)
        {
            return CurrentPage.DisplayAlert(title, message, buttonCloseText);
        }

        public Task ShowMessage(string message)
        {
            // Uses App.AppName as the title and a single OK button to close the alert.
            return ShowMessage(App.AppName, message, "OK");
        }

        public Task ShowServerUnreachableMessage()
        {
            return ShowMessage("The server can't be reached at the moment, please try again later.");
        }
    }
}
