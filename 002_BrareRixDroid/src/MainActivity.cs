using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Platform;
using MvvmCross.Forms.Droid.Views;
using Plugin.CurrentActivity;
using BrareRix.Services;
using Xamarin.Forms;

namespace BrareRix.Droid
{
    [Activity(
        Label = "@string/app_name",
        Icon = "@drawable/ic_launcher",
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : MvxFormsAppCompatActivity
    {
        /// <summary>
        /// BackgroundAggregator subscribes before the app is loaded, so the start message that
        /// App.OnStart sends finds it. The Forms app is the one Setup made, which the presenter
        /// already shows its first page in.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            DependencyService.Register<IManageSubscription, ManageSubscription>();
            CrossCurrentActivity.Current.Activity = this;
            Xamarin.Essentials.Browser.Opener = url => { StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url))); return Task.CompletedTask; };
            BackgroundAggregator.Init(this);

            LoadApplication(MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).Setup.FormsApplication);
        }
    }
}
