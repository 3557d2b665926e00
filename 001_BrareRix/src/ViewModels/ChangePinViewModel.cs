/*
 * Lets the user set a new PIN. Save checks that both entries are filled in, at least four
 * characters long and equal, and shows an alert for the first rule that fails. Only when every
 * check passes does it store the PIN for the account held in AppSettings, log an event, confirm
 * and close the screen. The lifecycle overrides only call the base.
 */
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Services;
using BrareRix.ViewModels.Base;

namespace BrareRix.ViewModels
{
    public class ChangePinViewModel : BaseViewModel
    {
        public ChangePinViewModel(IMvxNavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        #region Properties

        string mPin;
        public string Pin
        {
            get { return mPin; }
            set { SetProperty(ref mPin, value); }
        }

        string mConfirmPin;
        public string ConfirmPin
        {
            get { return mConfirmPin; }
            set { SetProperty(ref mConfirmPin, value); }
        }
        #endregion

        #region ViewEvents

        /// <summary>
        /// The expression-bodied property builds a new command object each time it is read.
        /// </summary>
        public IMvxAsyncCommand SaveCommand => new MvxAsyncCommand(Save);

        async Task Save()
        {
            // The checks run in this order, so only the first failing rule is reported. For
            // example, Pin "12" with an empty ConfirmPin shows "Please re-enter pin", not the
            // length message.
            if (string.IsNullOrWhiteSpace(Pin))
            {
                await DisplayAlert("Error", "Please enter pin", "Ok");
            }
            else if (string.IsNullOrWhiteSpace(ConfirmPin))
            {
                await DisplayAlert("Error", "Please re-enter pin", "Ok");
            }
            else if (Pin.Length < 4)
            {
                await DisplayAlert("Error", "Please enter a 4 digit pin", "Ok");
            }
            else if (ConfirmPin.Length < 4)
            {
                await DisplayAlert("Error", "Please confirm with a 4 digit pin", "Ok");
            }
            else if (!Pin.Equals(ConfirmPin))
            {
                await DisplayAlert("Error", "Pin do not match", "Ok");
            }
            else
            {
                // The PIN is saved before the success alert, so it is already stored when the
                // screen closes.
                AppSettings.SavePin(AppSettings.YodleeAccount, Pin);
                AppManager.Instance.TrackEvent("Change Pin", null);
                await DisplayAlert(App.AppName, "Pin changed successfully", "Close");
                await NavigationService.Close(this);
            }
        }

        #endregion
    }
}
