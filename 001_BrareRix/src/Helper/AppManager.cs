/*
 * Holds one shared instance that wraps analytics and crash reporting and runs a few server calls
 * whose results feed local settings. Syncing subscriptions and the finance filter resolves a
 * repository from the container and writes what comes back into AppSettings. When a call fails,
 * the write is skipped. The budget and account limits are read back from AppSettings. The two
 * notification calls report any exception to crash tracking instead of passing it on.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrareRix.CommandResults.Budget;
using BrareRix.Commands;
using BrareRix.Infrastructure;
using BrareRix.Models;
using BrareRix.Repositories;
using BrareRix.ViewModels;
using BrareRix.ViewModels.Data;
using MvvmCross.Platform;

namespace BrareRix.Helper
{
    public class AppManager
    {
        /// <summary>
        /// Created on the first read of Instance and reused on every later read.
        /// </summary>
        private static AppManager mInstance = null;
        public static AppManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new AppManager();
                }
                return mInstance;
            }
        }
        public void TrackEvent(string name, Dictionary<string, string> properties)
        {
            Analytics.TrackEvent(name, properties);
        }
        public void TrackEvent(string name)
        {
            TrackEvent(name, null);
        }

        public void TrackCancelSubscription(string productId)
        {
            TrackEvent("Cancel subscription", new Dictionary<string, string> { { "ProductId", productId } });
        }

        public void TrackPurchaseSubscription(string productId)
        {
            TrackEvent("Purchase subscription", new Dictionary<string, string> { { "ProductId", productId } });
        }

        /// <summary>
        /// Stores the subscriptions as the server has them; none on the server clears the stored
        /// ones.
        /// </summary>
        public async Task SyncSubscription()
        {
            var response = await Mvx.Resolve<ISubscriptionRepository>().GetSubscriptionsAsync(SubscriptionStateType.All);
            // A failed call leaves the stored subscriptions as they were, while a successful call
            // with no subscriptions clears them.
            if (!response.IsSuccess)
            {
                return;
            }
            if (response.Subscriptions == null || response.Subscriptions.Count == 0)
            {
                AppSettings.ClearSubscription();
                return;
            }
            // Stored under the signed-in user's id, so the user info must already be saved before
            // this runs.
            AppSettings.SaveSubscriptions(AppSettings.GetUserInfo().UserId, response.Subscriptions);
        }

        /// <summary>
        /// Stores the server's finance filter and the date range derived from it, as saving the
        /// filter does.
        /// </summary>
        public async Task SyncFinanceFilter()
        {
            var response = await Mvx.Resolve<IUserPreferencesRepository>().GetFinanceFilter();
            // A failed call, or no filter on the server, leaves every stored value untouched.
            if (!response.IsSuccess || response.Filter == null)
            {
                return;
            }
            // A date or recurrence string that does not parse throws here, before any setting is
            // written.
            var lastCreditDate = DateTime.Parse(response.Filter.LastCreditDate);
            var recurrance = (IncomeRecurrance)Enum.Parse(typeof(IncomeRecurrance), response.Filter.Recurrance);
            // Stored as the enum name, so a numeric string from the server is kept as the matching
            // member name. The dream form parses this same setting back into the enum.
            AppSettings.IncomeRecurrance = recurrance.ToString();
            AppSettings.LastCreditDate = response.Filter.LastCreditDate;
            // The range ends at the last credit date and starts at a date derived from it and the
            // recurrence. The end is written as a formatted date string, while LastCreditDate
            // keeps the server's raw text.
            AppSettings.From = HelperClasses.GetFromDate(lastCreditDate, recurrance);
            AppSettings.To = lastCreditDate.ToYodleeDateString();
        }

        public async Task<string> GetLatestAppVersion()
        {
            // Every platform other than iOS is reported as Android.
            var platform = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? RealityInfrastructureType.iOS : RealityInfrastructureType.Android;
            var response = await Mvx.Resolve<IInfrastructureRepository>().GetCurrentAppVersion(platform);
            // Null means the version could not be fetched.
            return response.IsSuccess ? response.Version : null;
        }

        /// <summary>
        /// A limit of -1 means that no scheme has been stored, and then nothing is limited.
        /// </summary>
        public bool CanAddBudgets(List<BudgetVm> budgets)
        {
            return AppSettings.MaxBudgets < 0 || (budgets?.Count ?? 0) < AppSettings.MaxBudgets;
        }

        /// <summary>
        /// Same rule as for budgets. With a limit of 3, two linked accounts give true and three
        /// give false. A null list counts as zero, and a limit of zero allows none.
        /// </summary>
        public bool CanAddAccounts(List<LinkedAccountItemViewModel> accounts)
        {
            return AppSettings.MaxAccounts < 0 || (accounts?.Count ?? 0) < AppSettings.MaxAccounts;
        }

        public List<Locale> GetSupportedLocale()
        {
            return new[] { AppConstants.DefaultLocale, "en_AU", "en_GB" }.Select(l => new Locale { Value = l }).ToList();
        }

        public async Task MarkDreamsNotified(MarkDreamsNotifiedCommand command)
        {
            // Errors are sent to crash reporting and swallowed, so the caller is not told whether
            // marking succeeded.
            try
            {
                await Mvx.Resolve<IDreamRepository>().MarkDreamNotified(command);
            }
            catch (Exception ex)
            {
                TrackError(ex);
            }
        }

        public async Task MarkBudgetsNotified(MarkBudgetNotifiedCommand command)
        {
            // Failures are handled as for dreams: reported and not rethrown.
            try
            {
                await Mvx.Resolve<IBudgetRepository>().MarkBudgetNotified(command);
            }
            catch (Exception ex)
            {
                TrackError(ex);
            }
        }

        public void TrackError(string error)
        {
            // The message is wrapped in an exception that is never thrown, so the report carries
            // no stack trace.
            Crashes.TrackError(new System.Exception(error));
        }
        public void TrackError(System.Exception ex)
        {
            Crashes.TrackError(ex);
        }
    }
}
