// Example host, a stand-in for the Android device: it starts the app's launcher activity
// (SplashScreen) on the Android stand-in, which runs the activities and services the app asks
// for, and prints the page on screen with its view model's bound values. Then it reads commands
// from standard input, one a line, runs each on the main thread, as a touch is, and prints the
// page once that thread is idle and the app's calls to the API have come back:
//   tap [k] <button text>  press the (k-th) button     type <n> <text>   fill the n-th entry (from 1)
//   pick <n> <item>        choose in the n-th picker   date <n> <yyyy-MM-dd>   set the n-th date picker
//   toggle <n>             flip the n-th switch        menu   open the menu
//   back                   Android's back button: closes the popup, else the top modal, else goes back
//   answer <button>        answer the next alert with that button
//   home / resume          the app goes to the background / comes back
//   offline / online       the network goes / comes back
//   push <title>|<message>|<key>=<value>,...   a push notification arrives
//   quit (or end of input)
// The top popup, when one is open, is the page that is printed and acted on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Microsoft.AppCenter.Push;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main()
        {
            var device = new AndroidDevice();
            device.LaunchMain(typeof(BrareRix.Droid.Setup).Assembly);
            Settle();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Looper.MainLooper.Send(() => Run(line));
                Settle();
            }
        }

        private static void Run(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var argument = words.Length > 1 ? words[1] : string.Empty;
            var page = CurrentPage();
            var (number, rest) = Numbered(argument);
            switch (words[0])
            {
                case "tap":
                    var text = number > 0 && rest.Length > 0 ? rest : argument;
                    var button = Views(page).OfType<Button>().Where(b => b.Text == text).ElementAtOrDefault(Math.Max(number, 1) - 1);
                    if (button == null)
                    {
                        Console.WriteLine("No button " + argument);
                    }
                    button?.SendClicked();
                    break;
                case "type":
                    Views(page).OfType<Entry>().ElementAt(number - 1).Text = rest;
                    break;
                case "pick":
                    var picker = Views(page).OfType<Picker>().ElementAt(number - 1);
                    picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
                    picker.SelectedIndex = picker.Items.IndexOf(rest);
                    picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
                    break;
                case "date":
                    Views(page).OfType<DatePicker>().ElementAt(number - 1).Date = DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "toggle":
                    var toggle = Views(page).OfType<Switch>().ElementAt(number - 1);
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "menu":
                    Pages(Application.Current.MainPage).OfType<MasterDetailPage>().First().IsPresented = true;
                    break;
                case "back":
                    var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                    if (popup == null)
                    {
                        (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage).SendBackButtonPressed();
                    }
                    else if (!popup.SendBackButtonPressed())
                    {
                        PopupNavigation.Instance.PopAsync();
                    }
                    break;
                case "answer":
                    FormsAlerts.Answers.Enqueue(argument);
                    break;
                case "home":
                    AndroidDevice.Current.MoveTaskToBack();
                    break;
                case "resume":
                    AndroidDevice.Current.BringToFront();
                    break;
                case "offline":
                case "online":
                    Connectivity.SetNetworkAccess(words[0] == "online" ? NetworkAccess.Internet : NetworkAccess.None);
                    break;
                case "push":
                    var parts = argument.Split('|');
                    Push.Deliver(new PushNotificationReceivedEventArgs
                    {
                        Title = parts[0],
                        Message = parts.ElementAtOrDefault(1),
                        CustomData = (parts.ElementAtOrDefault(2) ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
                            .Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.ElementAtOrDefault(1))
                    });
                    break;
            }
        }

        /// <summary>A leading number (0 when there is none) and the text after it.</summary>
        private static (int Number, string Text) Numbered(string argument)
        {
            var parts = argument.Split(' ', 2);
            return int.TryParse(parts[0], out var number) ? (number, parts.ElementAtOrDefault(1) ?? string.Empty) : (0, argument);
        }

        /// <summary>
        /// Waits until the main thread is idle, no call to the API is in flight and the screen's
        /// view model has stopped loading, then prints the page.
        /// </summary>
        private static void Settle()
        {
            for (var waited = 0; waited < 30000; waited += 300)
            {
                Thread.Sleep(300);
                Looper.MainLooper.WaitUntilIdle();
                var loading = false;
                Looper.MainLooper.Send(() =>
                {
                    var context = CurrentPage().BindingContext;
                    loading = context?.GetType().GetProperty("IsLoading")?.GetValue(context) is true;
                });
                if (!loading)
                {
                    break;
                }
            }

            Looper.MainLooper.Send(Print);
        }

        private static Page CurrentPage()
        {
            var main = Application.Current.MainPage;
            var page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                if (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is MasterDetailPage masterDetail)
                {
                    page = masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail;
                }
                else
                {
                    return page;
                }
            }
        }

        private static void Print()
        {
            var page = CurrentPage();
            Console.WriteLine("=== " + page.GetType().Name + " (" + page.BindingContext?.GetType().Name + ")");
            foreach (var view in Views(page).Where(v => v.IsVisible))
            {
                var text = view is Label label ? label.Text
                    : view is Button button ? "[" + button.Text + "]"
                    : view is Entry entry ? "<" + entry.Placeholder + ": " + entry.Text + ">"
                    : view is Picker picker ? "{" + picker.Title + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : null) + "}"
                    : view is DatePicker datePicker ? "{" + datePicker.Date.ToShortDateString() + "}"
                    : view is Switch toggle ? "(" + (toggle.IsToggled ? "on" : "off") + ")"
                    : view is SfChart chart ? string.Join("\n  ", chart.Series.Select((series, i) => "~ series " + (i + 1) + ": " + Points(series)))
                    : null;
                if (!string.IsNullOrEmpty(text))
                {
                    Console.WriteLine("  " + text);
                }
            }
        }

        /// <summary>Each item's x and value, read through the series' binding paths.</summary>
        private static string Points(ChartSeries series) => string.Join(", ", (series.ItemsSource ?? new object[0]).Cast<object>().Select(item =>
        {
            var x = item.GetType().GetProperty(series.XBindingPath ?? "XValue")?.GetValue(item);
            return (x is DateTime date ? date.ToString("yyyy-MM-dd") : x) + " " + item.GetType().GetProperty(series.YBindingPath ?? "YValue")?.GetValue(item);
        }));

        private static IEnumerable<Element> Pages(Page page) =>
            page == null ? Enumerable.Empty<Element>() : new[] { page }.Concat(page.LogicalChildren.OfType<Page>().SelectMany(Pages));

        private static IEnumerable<View> Views(Element element) =>
            element.LogicalChildren.SelectMany(child => child is View view && view.IsVisible ? new[] { view }.Concat(Views(view)) : child is View ? Enumerable.Empty<View>() : Views(child));
    }
}
