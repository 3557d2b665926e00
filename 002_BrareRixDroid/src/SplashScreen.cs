/*
 * Launcher activity that shows the splash layout while MvvmCross initializes. It then starts
 * MainActivity, lets the base class run its first navigation, and calls Finish so the splash
 * screen leaves the back stack.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Droid.Views;

namespace BrareRix.Droid
{
    [Activity(
       Label = "@string/app_name",
       MainLauncher = true,
        Icon = "@drawable/ic_launcher",
       Theme = "@style/Theme.Splash",
       ScreenOrientation = ScreenOrientation.Portrait)]
  
    public class SplashScreen
        : MvxSplashScreenActivity
    {
        public SplashScreen()
            : base(Resource.Layout.SplashScreen)
        {
        }
   
        protected override void TriggerFirstNavigate()
        {
            base.StartActivity(typeof(MainActivity));
            base.TriggerFirstNavigate();
            Finish();
        }
    }


}
