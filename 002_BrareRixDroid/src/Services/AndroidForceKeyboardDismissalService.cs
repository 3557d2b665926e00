/*
 * Hides the soft keyboard for the current activity's window through the input method manager.
 * NotAlways leaves a keyboard the user opened explicitly on screen, and a null current activity
 * makes the call throw.
 */
using Android.Content;
using Android.Views.InputMethods;
using Plugin.CurrentActivity;
using BrareRix.Behavior;

namespace BrareRix.Droid.Services
{
    public class AndroidForceKeyboardDismissalService : IForceKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            InputMethodManager inputMethodManager = InputMethodManager.FromContext(CrossCurrentActivity.Current.Activity.ApplicationContext);

            inputMethodManager.HideSoftInputFromWindow(CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
        }
    }
}
