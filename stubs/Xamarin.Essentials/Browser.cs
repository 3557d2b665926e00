// Stand-in for Xamarin.Essentials Browser (not served here; the package's netstandard build only
// throws). OpenAsync hands the address to Browser.Opener, which a platform head or test sets;
// until one is set, the address is printed.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        /// <summary>Opens an address; null means the address is only printed.</summary>
        public static Func<string, Task> Opener { get; set; }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            var opener = Opener;
            if (opener == null)
            {
                Console.WriteLine("[Browser] Open (" + launchMode + "): " + uri);
                return Task.CompletedTask;
            }
            return opener(uri);
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(uri?.OriginalString, launchMode);
        }
    }
}
