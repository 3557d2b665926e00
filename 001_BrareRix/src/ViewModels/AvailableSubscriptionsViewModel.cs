/*
 * Shows the store subscription products the user can still buy and runs the purchase and cancel
 * flows for them. Load asks the billing service for products, drops any whose ProductId matches a
 * stored subscription in the InActive state, and wraps the rest in item view models that point
 * back here. A purchase asks for confirmation, buys "reality_monthly" through the store, records
 * it with the repository, stores the returned subscription in settings and then closes the page. A
 * cancel sends "reality_monthly" to the device's own subscription page and cancels other products
 * through the repository; both paths then sync subscriptions and reload the list.
 */
using BrareRix.CommandResults;
using BrareRix.Commands;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Pages;
using BrareRix.Repositories;
using BrareRix.Services;
using BrareRix.ViewModels.Base;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace BrareRix.ViewModels
{
    public class AvailableSubscriptionsViewModel : BaseViewModel
    {
        /// <summary>
        /// The billing service supplies the product list and performs store purchases, while the
        /// repository records purchases and cancellations on the server side.
        /// </summary>
        private IInAppBillingService InAppBillingService;
        private ISubscriptionRepository SubscriptionRepository;

        public AvailableSubscriptionsViewModel(IMvxNavigationService navigationService, IDialogService dialogService,
            IInAppBillingService inAppBillingService, ISubscriptionRepository subscriptionRepository)
            : base(navigationService, dialogService)
        {
            InAppBillingService = inAppBillingService;
            SubscriptionRepository = subscriptionRepository;
        }

        /// <summary>
        /// Set only when, at Initialize, the app's main page is a NavigationPage whose current page
        /// is a DashBoardPage; otherwise it stays null.
        /// </summary>
        public DashBoardViewModel DashBoardViewModel { get; set; }

        /// <summary>
        /// Replaced with a new collection on each load that leaves at least one product; when
        /// filtering leaves none, the previous collection (null on first load) is kept.
        /// </summary>
        private ObservableCollection<RealitySubscriptionItemViewModel> mRealitySubscriptions;
        public ObservableCollection<RealitySubscriptionItemViewModel> RealitySubscriptions
        {
            get { return mRealitySubscriptions; }
            set { SetProperty(ref mRealitySubscriptions, value); }
        }

        private string inAppPurchaseText;
        public string InAppPurchaseText
        {
            get { return inAppPurchaseText; }
            set { SetProperty(ref inAppPurchaseText, value); }
        }

        /// <summary>
        /// False until the first Load finishes, whether it succeeds or fails, and never set back to
        /// false here.
        /// </summary>
        private bool showInAppArtefacts;
        public bool ShowInAppArtefacts
        {
            get { return showInAppArtefacts; }
            set { SetProperty(ref showInAppArtefacts, value); }
        }

        public override Task Initialize()
        {
            // The as cast yields null for any other main page type, which skips the dashboard
            // link.
            var navPage = Application.Current.MainPage as NavigationPage;

            if (navPage != null &&
                navPage.CurrentPage is DashBoardPage page)
            {
                DashBoardViewModel = page.ViewModel;
            }

            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            AppManager.Instance.TrackEvent("Navigate to subscriptions");

            // Platforms other than iOS and Android leave InAppPurchaseText unchanged.
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    InAppPurchaseText = "Payment will be charged to your iTunes Account on confirming your purchase. Subscription automatically renews unless auto-renew is turned off at-least 24 hours before the end of the current period. Your account will be charged for renewal in accordance with your plan, within 24 hours prior to the end of the current period. You can manage subscriptions or turn off auto-renew by going to your iTunes Account settings after the purchase.";
                    break;
                case "Android":
                    InAppPurchaseText = "Payment will be charged to your PlayStore Account on confirming your purchase. Subscription automatically renews unless auto-renew is turned off at-least 24 hours before the end of the current period. Your account will be charged for renewal in accordance with your plan, within 24 hours prior to the end of the current period. You can manage subscriptions or turn off auto-renew by going to your PlayStore Account settings after the purchase.";
                    break;
            }

            // Runs on every appearance, so the list is fetched again whenever the page is shown.
            Load();
        }

        /// <summary>
        /// async void, so callers cannot await it: ViewAppeared, PurchaseSubscriptionAsync and
        /// CancelSubscriptionAsync start it and carry on, and every error is handled inside.
        /// </summary>
        private async void Load()
        {
            try
            {
                ShowLoading();

                var products = await InAppBillingService.GetProductsAsync();

                // A null product list is turned into an exception so the catch block shows its
                // message.
                if (products == null)
                {
                    throw new Exception("We're are unable to fetch subscriptions, try again later");
                }

                // The ?. keeps inactiveSubscriptions null when settings return null, which skips
                // the filtering below.
                var inactiveSubscriptions = AppSettings.GetSubscriptions(true)?.Where(s => s.State == SubscriptionStateType.InActive);

                if (inactiveSubscriptions != null)
                {
                    foreach (var subscription in inactiveSubscriptions)
                    {
                        // Matching is by ProductId, removing only the first match, so products
                        // must be a mutable list. Example: products A, B, C with B stored as
                        // InActive leaves A and C.
                        var product = products.FirstOrDefault(s => s.ProductId.Equals(subscription.ProductId));

                        if (product != null)
                            products.Remove(product);
                    }
                }

                if (products.Count > 0)
                {
                    // Each item gets a back reference to this view model through ParentViewModel.
                    RealitySubscriptions = new ObservableCollection<RealitySubscriptionItemViewModel>(products.Select(arg => new RealitySubscriptionItemViewModel
                    {
                        ProductId = arg.ProductId,
                        Name = arg.Name,
                        Description = arg.Description,
                        LocalizedPrice = arg.LocalizedPrice,
                        ParentViewModel = this
                    }));
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // The message comes straight from the exceptions thrown above or from the billing
                // service.
                await DisplayAlert(App.AppName, e.Message, "Close");
            }
            finally
            {
                HideLoading();
                // Set in finally, so the store text and links are shown even when the fetch
                // failed.
                ShowInAppArtefacts = true;
            }
        }

        /// <summary>
        /// Expression-bodied, so a new command is created on every read of the property.
        /// </summary>
        public IMvxCommand ViewTermsCommand => new MvxAsyncCommand(OpenTermsOfService);

        private async Task OpenTermsOfService()
        {
            await Xamarin.Essentials.Browser.OpenAsync(new Uri(AppConstants.TermsOfServiceUrl), Xamarin.Essentials.BrowserLaunchMode.External);
        }

        public IMvxCommand ViewPrivacyCommand => new MvxAsyncCommand(OpenPrivacyPolicy);

        private async Task OpenPrivacyPolicy()
        {
            await Xamarin.Essentials.Browser.OpenAsync(new Uri(AppConstants.PrivacyPolicyUrl), Xamarin.Essentials.BrowserLaunchMode.External);
        }

        /// <summary>
        /// ShowingIAP is true only while the purchase is in progress and is reset in finally.
        /// Close(this) is also in finally, so the page closes after every attempt, including a
        /// declined confirmation or a failure, right after Load was started.
        /// </summary>
        public async Task PurchaseSubscriptionAsync(RealitySubscriptionItemViewModel item)
        {
            try
            {
                ShowLoading();
                AppSettings.ShowingIAP = true;

                // HandlePurchase rethrows its errors with the same message, and they are shown by
                // the catch below.
                await HandlePurchase(item);

                Load();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert(App.AppName, e.Message, "Close");
            }
            finally
            {
                HideLoading();
                AppSettings.ShowingIAP = false;
                Close(this);
            }
        }

        /// <summary>
        /// The loading indicator is shown before the confirmation dialog and hidden in finally,
        /// even when the user declines.
        /// </summary>
        public async Task CancelSubscriptionAsync(RealitySubscriptionItemViewModel item)
        {
            try
            {
                ShowLoading();

                if (await DisplayAlert(App.AppName, "Confirm to cancel your Subscription", "Confirm", "Cancel"))
                {
                    // Looks up the stored subscription by product id; a null result is reported
                    // below as an invalid subscription.
                    var subscription = AppSettings.GetSubscriptions(item.ProductId);

                    if (subscription != null)
                    {
                        // A stored subscription without a SubscriptionId cannot be cancelled on
                        // either path, so the flow stops here.
                        if (string.IsNullOrEmpty(subscription.SubscriptionId))
                        {
                            throw new Exception("Looks like you have an invalid subscription, logout and try again");
                        }

                        // "reality_monthly" is billed by a store, so it has to be managed on the
                        // platform that sold it; a Source that does not match the running platform
                        // throws. Any other Source value falls through.
                        if (item.ProductId.Equals("reality_monthly"))
                        {
                            switch (subscription.Source)
                            {
                                case SubscriptionSourceType.GooglePlayStore:
                                    if (Device.RuntimePlatform.Equals("iOS"))
                                    {
                                        throw new Exception("Please manage this subscription from an Android device");
                                    }
                                    break;
                                case SubscriptionSourceType.AppleAppStore:
                                    if (Device.RuntimePlatform.Equals("Android"))
                                    {
                                        throw new Exception("Please manage this subscription from an iOS device");
                                    }
                                    break;
                            }

                            // Tells the user that the store takes time to reflect the change, then
                            // opens the device's subscription management through the
                            // platform-specific IManageSubscription service.
                            await DisplayAlert(App.AppName, "You will be redirected to the subscriptions page on your device, allow some time to reflect the change through the " + (Device.RuntimePlatform.Equals("iOS") ? "Apple AppStore" : "Google PlayStore"), "Ok");

                            DependencyService.Get<IManageSubscription>().ManageSubscriptions();
                        }
                        else
                        {
                            // Products other than "reality_monthly" are cancelled on the server;
                            // on failure the first entry of Errors becomes the message shown.
                            ApiResponse response = await SubscriptionRepository.CancelSubscriptionAsync(new CancelSubscriptionCommand
                            {
                                SubscriptionId = subscription.SubscriptionId
                            });

                            if (!response.IsSuccess)
                            {
                                throw new Exception(response.Errors[0]);
                            }

                            AppManager.Instance.TrackCancelSubscription(item.ProductId);
                        }

                        // Both branches sync stored subscriptions and then reload, and Load drops
                        // every product whose stored state is InActive.
                        await AppManager.Instance.SyncSubscription();

                        Load();
                    }
                    else
                    {
                        await DisplayAlert(App.AppName, "Looks like you have an invalid subscription, logout and try again", "Close");
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert(App.AppName, e.Message, "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Only "reality_monthly" goes through the store. The purchase tracking event fires
        /// whenever the user confirms, for any product id and whether or not the store completed.
        /// </summary>
        private async Task HandlePurchase(RealitySubscriptionItemViewModel item)
        {
            try
            {
                if (await DisplayAlert(App.AppName, "Confirm to start your subscription", "Confirm", "Cancel"))
                {
                    if (item.ProductId == "reality_monthly")
                    {
                        // A new GUID string is passed with each purchase attempt.
                        KeyValuePair<bool, MakePurchaseResponse> purchase = await InAppBillingService.MakePurchaseAsync(item.ProductId, Guid.NewGuid().ToString());

                        // A false Key means the store purchase did not complete: no server
                        // record is made and the user is told.
                        if (purchase.Key)
                        {
                            // Source comes from the running platform: Android maps to
                            // GooglePlayStore and any other platform to AppleAppStore. The store
                            // result is serialized to JSON as PayLoad, and StartedOn is in UTC.
                            PurchaseSubscriptionResponse response = await SubscriptionRepository.PurchaseSubscriptionAsync(new PurchaseSubscriptionCommand
                            {
                                Name = item.Name,
                                ProductId = item.ProductId,
                                StartedOn = DateTime.UtcNow,
                                Source = Device.RuntimePlatform.Equals("Android") ? SubscriptionSourceType.GooglePlayStore : SubscriptionSourceType.AppleAppStore,
                                PayLoad = JsonConvert.SerializeObject(purchase.Value),
                                AllowRePurchase = true
                            });

                            if (response == null)
                            {
                                throw new Exception("Could not process your request, please try again");
                            }

                            if (!response.IsSuccess)
                            {
                                throw new Exception(response.Errors[0]);
                            }

                            // Saves the returned subscription under the current user's id, where
                            // Load and CancelSubscriptionAsync look subscriptions up.
                            AppSettings.UpdateSubscription(AppSettings.GetUserInfo().UserId, response.Subscription);

                            await DisplayAlert(App.AppName, "Subscription purchased", "Close");
                        }
                        else
                        {
                            await DisplayAlert(App.AppName, "The store did not complete the purchase", "Close");
                        }
                    }

                    AppManager.Instance.TrackPurchaseSubscription(item.ProductId);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // The error is reported here, and the caller receives a new exception that carries
                // only the message.
                throw new Exception(e.Message);
            }
        }
    }
}
