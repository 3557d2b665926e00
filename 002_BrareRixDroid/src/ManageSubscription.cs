/*
 * Opens the Play Store subscriptions page in whichever app handles the view intent. NewTask is set
 * because the launch uses the application context rather than an activity.
 */
using Android.App;
using Android.Content;
using Android.Net;
using BrareRix.Services;

namespace BrareRix.Droid
{
    public class ManageSubscription : IManageSubscription
    {

        public void ManageSubscriptions()
        {
            var intent = new Intent(Intent.ActionView, Uri.Parse("https://play.google.com/store/account/subscriptions"));
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
