// Example host, a stand-in for the Android device: it starts the app's launcher activity
// (SplashScreen) on the Android stand-in, which runs the activities and services the app asks
// for, and prints the page on screen with its view model's bound values. Then it reads commands
// from standard input, one a line, runs each on the main thread, as a touch is, and prints the
// page once that thread is idle and the app's calls to the API have come back:
//   tap <button text>    press a button          type <n> <text>   fill the n-th entry (from 1)
//   pick <n> <item>      choose in the n-th picker   menu / back   open the menu / go back
//   answer <button>      answer the next alert with that button     quit (or end of input)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Program
    {
        private static int mRequestsInFlight;

        public static void Main()
        {
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpRequests());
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
            switch (words[0])
            {
                case "tap":
                    var button = Views(page).OfType<Button>().FirstOrDefault(b => b.IsVisible && b.Text == argument);
                    if (button == null)
                    {
                        Console.WriteLine("No button " + argument);
                    }
                    button?.SendClicked();
                    break;
                case "type":
                    var entryArguments = argument.Split(' ', 2);
                    Views(page).OfType<Entry>().ElementAt(int.Parse(entryArguments[0]) - 1).Text = entryArguments.Length > 1 ? entryArguments[1] : string.Empty;
                    break;
                case "pick":
                    var pickArguments = argument.Split(' ', 2);
                    Views(page).OfType<Picker>().ElementAt(int.Parse(pickArguments[0]) - 1).SelectedItem = pickArguments[1];
                    break;
                case "menu":
                    Pages(Application.Current.MainPage).OfType<MasterDetailPage>().First().IsPresented = true;
                    break;
                case "back":
                    Application.Current.MainPage.SendBackButtonPressed();
                    break;
                case "answer":
                    FormsAlerts.Answers.Enqueue(argument);
                    break;
            }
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
                if (Volatile.Read(ref mRequestsInFlight) > 0)
                {
                    continue;
                }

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
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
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
                    : view is Picker picker ? "{" + picker.Title + ": " + picker.SelectedItem + "}"
                    : view is DatePicker datePicker ? "{" + datePicker.Date.ToShortDateString() + "}"
                    : view is Switch toggle ? "(" + (toggle.IsToggled ? "on" : "off") + ")"
                    : null;
                if (!string.IsNullOrEmpty(text))
                {
                    Console.WriteLine("  " + text);
                }
            }
        }

        private static IEnumerable<Element> Pages(Page page) =>
            page == null ? Enumerable.Empty<Element>() : new[] { page }.Concat(page.LogicalChildren.OfType<Page>().SelectMany(Pages));

        private static IEnumerable<View> Views(Element element) =>
            element.LogicalChildren.SelectMany(child => child is View view && view.IsVisible ? new[] { view }.Concat(Views(view)) : child is View ? Enumerable.Empty<View>() : Views(child));

        /// <summary>Counts the HTTP requests in flight from the runtime's HTTP diagnostics.</summary>
        private sealed class HttpRequests : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(System.Diagnostics.DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this);
                }
            }

            public void OnNext(KeyValuePair<string, object> diagnostic)
            {
                if (diagnostic.Key == "System.Net.Http.Request")
                {
                    Interlocked.Increment(ref mRequestsInFlight);
                }
                else if (diagnostic.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref mRequestsInFlight);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
