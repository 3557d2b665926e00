// Stand-in for Microsoft.AppCenter.Push (not served here): no push service exists, so a test or
// host hands a notification to Push.Deliver, which raises PushNotificationReceived.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Push
{
    public class PushNotificationReceivedEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> CustomData { get; set; }
    }

    public class Push
    {
        public static event EventHandler<PushNotificationReceivedEventArgs> PushNotificationReceived;

        public static void Deliver(PushNotificationReceivedEventArgs notification)
        {
            Console.WriteLine("[AppCenter] Push delivered: " + notification?.Title + " / " + notification?.Message);
            PushNotificationReceived?.Invoke(null, notification);
        }
    }
}
