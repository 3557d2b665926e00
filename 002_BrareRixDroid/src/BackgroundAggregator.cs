/*
 * Connects Xamarin.Forms messages to an Android service. After Init, a StartLongRunningTask
 * message starts RealityBackgroundService and a StopLongRunningTask message stops it, both through
 * the given context, which is also the subscriber.
 */
using Android.Content;
using BrareRix.Droid.Services;
using BrareRix.Services;
using Xamarin.Forms;

namespace BrareRix.Droid
{
    public class BackgroundAggregator
    {
        public static void Init(ContextWrapper context)
        {
            // The handlers ignore the message object. Only the message name has to match the one
            // the sender uses.
            MessagingCenter.Subscribe<StartLongRunningTask>(context, "StartLongRunningTask",
                (message) =>
                {
                    var intent = new Intent(context, typeof(RealityBackgroundService));
                    context.StartService(intent);
                });


            MessagingCenter.Subscribe<StopLongRunningTask>(context, "StopLongRunningTask",
                (message) =>
                {
                    var intent = new Intent(context, typeof(RealityBackgroundService));
                    context.StopService(intent);
                });
        }
    }
}
