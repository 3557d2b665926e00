// Stand-in for Xamarin.Android's HTTP handler (Xamarin.Android.Net.AndroidClientHandler, not
// served here), a plain stand-in: Android allows no network I/O on the main thread, so a request
// is sent from a worker thread and never completes inside the main-thread callback that made it.
// The device hands it to the app's HTTP clients (Flurl's), as Xamarin.Android does to HttpClient.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http.Configuration;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.Run(() => base.SendAsync(request, cancellationToken), cancellationToken);
    }

    internal sealed class AndroidHttpClientFactory : DefaultHttpClientFactory
    {
        public override HttpMessageHandler CreateMessageHandler() => new AndroidClientHandler();
    }
}
