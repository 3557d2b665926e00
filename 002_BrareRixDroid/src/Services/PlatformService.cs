/*
 * Android implementation of IPlatformService covering keyboard dismissal, currency symbols, store
 * links, sending the task to the background and opening URLs, using the current activity from
 * CrossCurrentActivity. The first instance builds a static map from ISO currency code to display
 * symbol from every specific culture's region. Later instances reuse that map, so
 * GetCurrencySymbol depends on at least one constructor having run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Views.InputMethods;
using Plugin.CurrentActivity;
using BrareRix.Services;

namespace BrareRix.Droid.Services
{
    public class PlatformService : IPlatformService
    {
        private static IDictionary<string, string> map;
        public PlatformService()
        {
            if (map == null)
            {
                // Neutral cultures are filtered out because RegionInfo needs a specific culture,
                // and any LCID that RegionInfo rejects becomes null and is dropped. Many regions
                // share a currency, so grouping by ISO code and taking the first region's symbol
                // leaves one entry per code; for example, all euro-zone regions collapse into a
                // single EUR key.
                map = CultureInfo.GetCultures(CultureTypes.AllCultures)
                        .Where(c => !c.IsNeutralCulture)
                        .Select(culture =>
                        {
                            try
                            {
                                return new RegionInfo(culture.LCID);
                            }
                            catch
                            {
                                return null;
                            }
                        })
                        .Where(ri => ri != null)
                        .GroupBy(ri => ri.ISOCurrencySymbol)
                        .ToDictionary(x => x.Key, x => x.First().CurrencySymbol);

            }

        }

        /// <summary>
        /// Uses the same steps as AndroidForceKeyboardDismissalService: the keyboard is hidden for
        /// the current activity's decor view window.
        /// </summary>
        public void DismissKeyboard()
        {

            InputMethodManager inputMethodManager = InputMethodManager.FromContext(CrossCurrentActivity.Current.Activity.ApplicationContext);
            inputMethodManager.HideSoftInputFromWindow(CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
        }

        public string GetCurrencySymbol(string currency)
        {
            // A null or empty code returns "$" without consulting the map.
            if (string.IsNullOrEmpty(currency))
            {
                return "$";
            }
            else
            {
                string symbol;
                // An unknown code leaves symbol null, so the caller gets null rather than an
                // exception.
                map.TryGetValue(currency, out symbol);
                return symbol;
            }
        }

        public void GotoStore()
        {
            var packageName = Application.Context.PackageName;
            Intent intent;
            // The market: URI opens the Play Store app. If no activity handles it, the resulting
            // ActivityNotFoundException triggers the same request as a web URL that a browser can
            // open.
            try
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName));
                intent.AddFlags(ActivityFlags.NewTask);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + packageName));
                intent.AddFlags(ActivityFlags.NewTask);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
        }

        public bool IsIphoneX()
        {
            // Constant on Android; no device here takes that path.
            return false;
        }

        public bool MoveTaskToBack()
        {
            // Passing true moves the whole task back even when the current activity is not the
            // task's root. The result reports whether the move happened.
            return CrossCurrentActivity.Current.Activity.MoveTaskToBack(true);
        }

        public void OpenUrl(string url)
        {
            // There is no fallback as in GotoStore, so an ActivityNotFoundException from
            // StartActivity reaches the caller.
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            Intent intent = new Intent(Intent.ActionView, uri);

            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }
    }
}
