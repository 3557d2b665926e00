/*
 * Stores the app's settings in the cross-platform settings store, and each property reads or
 * writes one named key on every access, with nothing cached in memory. Account, device, PIN,
 * subscription and date strings go through Encryption.EncryptAes on write and
 * Encryption.DecryptAes on read; flags, counters and tokens are stored as given. Several keys hold
 * whole JSON lists. The PIN, device, linked-account and subscription methods read the key,
 * deserialize it, change the list in memory and serialize the full list back. Scheme limits and
 * subscription checks read back what UpdateScheme and SaveSubscriptions wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using BrareRix.CommandResults;
using BrareRix.Models;

namespace BrareRix.Helper
{
    public class AppSettings
    {
        /// <summary>
        /// Resolved on each use instead of being held in a field, so every property below goes
        /// straight to CrossSettings.Current.
        /// </summary>
        private static ISettings Settings => CrossSettings.Current;

        public static string Locale
        {
            // Falls back to AppConstants.DefaultLocale until a locale has been written.
            get => Settings.GetValueOrDefault("Locale", AppConstants.DefaultLocale);
            set => Settings.AddOrUpdateValue("Locale", value);
        }

        /// <summary>
        /// The stored key is the literal PushBugetId, shared by the getter and setter. Changing
        /// that literal would leave values saved under the old key unread.
        /// </summary>
        public static string PushBudgetId
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("PushBugetId", string.Empty));
            set => Settings.AddOrUpdateValue("PushBugetId", Encryption.EncryptAes(value));
        }
        /// <summary>
        /// Reads 0 when the key has never been written, so callers cannot tell an unset value from
        /// a stored 0.
        /// </summary>
        public static int PushDreamId
        {
            get => Settings.GetValueOrDefault("PushDreamId", 0);
            set => Settings.AddOrUpdateValue("PushDreamId", value);
        }
        public static bool ShowSecurityPopup
        {
            // Defaults to true, so the popup counts as due until something sets this to false.
            get => Settings.GetValueOrDefault("ShowSecurityPopup", true);
            set => Settings.AddOrUpdateValue("ShowSecurityPopup", value);
        }

        public static bool OnboardingDone
        {
            get => Settings.GetValueOrDefault("OnboardingDone", false);
            set => Settings.AddOrUpdateValue("OnboardingDone", value);
        }

        public static bool AppIsBackground
        {
            get => Settings.GetValueOrDefault("AppIsBackground", false);
            set => Settings.AddOrUpdateValue("AppIsBackground", value);
        }

        public static bool ShowingIAP
        {
            get => Settings.GetValueOrDefault("ShowingIAP", false);
            set => Settings.AddOrUpdateValue("ShowingIAP", value);
        }
        public static string Subscriptions
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("Subscriptions", string.Empty));
            set => Settings.AddOrUpdateValue("Subscriptions", Encryption.EncryptAes(value));
        }

        #region UserAuthenticationToken

        /// <summary>
        /// Unlike the encrypted string settings, AccessToken, RefreshToken and UserInfo are written
        /// as given and read back with an empty-string default.
        /// </summary>
        public static string AccessToken
        {
            get => Settings.GetValueOrDefault("AccessToken", string.Empty);
            set => Settings.AddOrUpdateValue("AccessToken", value);
        }

        public static string RefreshToken
        {
            get => Settings.GetValueOrDefault("RefreshToken", string.Empty);
            set => Settings.AddOrUpdateValue("RefreshToken", value);
        }

        public static string UserInfo
        {
            get => Settings.GetValueOrDefault("UserInfo", string.Empty);
            set => Settings.AddOrUpdateValue("UserInfo", value);
        }

        /// <summary>
        /// Stores the whole AuthenticationData object as one JSON string under UserInfo.
        /// GetUserInfo reverses it.
        /// </summary>
        public static void SaveUserInfo(AuthenticationData auth)
        {
            UserInfo = JsonConvert.SerializeObject(auth);
        }

        public static AuthenticationData GetUserInfo()
        {
            // The default is an empty string, not null, so an unset UserInfo passes this check and
            // goes to the deserializer.
            if (UserInfo != null) return JsonConvert.DeserializeObject<AuthenticationData>(UserInfo);
            return null;
        }

        #endregion

        public static bool IsConnected
        {
            get => Settings.GetValueOrDefault("IsConnected", false);
            set => Settings.AddOrUpdateValue("IsConnected", value);
        }

        /// <summary>
        /// IsFirstRun and the two first-visit flags default to true and stay true until written, so
        /// each reads as a first occurrence on a fresh install.
        /// </summary>
        public static bool IsFirstRun
        {
            get => Settings.GetValueOrDefault("IsFirstRun", true);
            set => Settings.AddOrUpdateValue("IsFirstRun", value);
        }

        public static bool IsFirstVisitDreamPage
        {
            get => Settings.GetValueOrDefault("IsFirstVisitDreamPage", true);
            set => Settings.AddOrUpdateValue("IsFirstVisitDreamPage", value);
        }

        public static bool IsFirstVisitFinancialPage
        {
            get => Settings.GetValueOrDefault("IsFirstVisitFinancialPage", true);
            set => Settings.AddOrUpdateValue("IsFirstVisitFinancialPage", value);
        }

        /// <summary>
        /// Private. Holds a JSON list of (encrypted email, encrypted PIN) pairs, and the list as a
        /// whole is encrypted again. It is only reached through LoginPin, PinExists, SavePin and
        /// ClearPin.
        /// </summary>
        private static string Pin
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("Pin", string.Empty));
            set => Settings.AddOrUpdateValue("Pin", Encryption.EncryptAes(value));
        }

        public static string DeviceId
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("DeviceId", string.Empty));
            set => Settings.AddOrUpdateValue("DeviceId", Encryption.EncryptAes(value));
        }

        /// <summary>
        /// Same shape as Pin: a JSON list of (encrypted email, encrypted device id) pairs,
        /// encrypted as a whole. It is maintained by SaveDevice and ClearDevice.
        /// </summary>
        public static string UserDevices
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("UserDevices", string.Empty));
            set => Settings.AddOrUpdateValue("UserDevices", Encryption.EncryptAes(value));
        }

        public static string YodleeAccount
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("YodleeAccount", string.Empty));
            set => Settings.AddOrUpdateValue("YodleeAccount", Encryption.EncryptAes(value));
        }

        public static string YodleePassword
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("YodleePassword", string.Empty));
            set => Settings.AddOrUpdateValue("YodleePassword", Encryption.EncryptAes(value));
        }

        public static bool IsYodleeRegistered
        {
            get => Settings.GetValueOrDefault("IsYodleeRegistered", false);
            set => Settings.AddOrUpdateValue("IsYodleeRegistered", value);
        }

        public static string LastCreditDate
        {
            // When the key is absent, the default is today's UTC date, formatted and then
            // encrypted so that DecryptAes can unwrap it. An unset value therefore reads as the
            // current day and moves forward daily until the setter writes one.
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("LastCreditDate",
                Encryption.EncryptAes((DateTime.UtcNow).ToYodleeDateString())));
            // The incoming string goes through ToYodleeDateString before encryption, so the getter
            // returns the same formatted form as the default.
            set => Settings.AddOrUpdateValue("LastCreditDate", Encryption.EncryptAes(value.ToYodleeDateString()));
        }

        public static string IncomeRecurrance
        {
            // The default is encrypted so that the decrypting getter yields "Monthly" when nothing
            // has been stored.
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("IncomeRecurrance", Encryption.EncryptAes("Monthly")));
            set => Settings.AddOrUpdateValue("IncomeRecurrance", Encryption.EncryptAes(value));
        }

        public static string From
        {
            // Unset From and To form a rolling window. Read on day D, From gives D minus 30 days
            // and To gives D, and both are recomputed on every read until written.
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("From",
                Encryption.EncryptAes((DateTime.UtcNow).AddDays(-30).ToYodleeDateString())));
            set => Settings.AddOrUpdateValue("From", Encryption.EncryptAes(value.ToYodleeDateString()));
        }
        public static string To
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("To",
                Encryption.EncryptAes((DateTime.UtcNow).ToYodleeDateString())));
            set => Settings.AddOrUpdateValue("To", Encryption.EncryptAes(value.ToYodleeDateString()));
        }

        public static string OfflineLinkedAccounts
        {
            // Defaults to null rather than an empty string. AccountStateChanged and
            // ChangeAccountState test with IsNullOrEmpty to cover both.
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("OfflineLinkedAccounts", null));
            set => Settings.AddOrUpdateValue("OfflineLinkedAccounts", Encryption.EncryptAes(value));
        }

        /// <summary>
        /// Thin method wrappers over PushBudgetId and PushDreamId; they add no logic.
        /// </summary>
        public static string GetPushBudgetId()
        {
            return PushBudgetId;
        }

        public static void SetPushBudgetId(string pushBudgetId)
        {
            PushBudgetId = pushBudgetId;
        }
        public static int GetPushDreamId()
        {
            return PushDreamId;
        }

        public static void SetPushDreamId(int pushDreamId)
        {
            PushDreamId = pushDreamId;
        }

        /// <summary>
        /// A null list is ignored, so the previous value stays. An empty list is still written, as
        /// an empty JSON array.
        /// </summary>
        public static void SaveOfflineLinkedAccounts(List<KeyValuePair<string,bool>> offlineLinkedAccounts)
        {
            if (offlineLinkedAccounts != null)
                OfflineLinkedAccounts = JsonConvert.SerializeObject(offlineLinkedAccounts);
        }
        /// <summary>
        /// True only when the account is stored and its saved flag differs from newState. For
        /// example, with stored ("a1", true), the call ("a1", false) gives true, ("a1", true) gives
        /// false, and ("b2", either) gives false because unknown accounts report no change.
        /// </summary>
        public static bool AccountStateChanged(string accountId,bool newState)
        {
            if (string.IsNullOrEmpty(OfflineLinkedAccounts)) return false;
            var linkedAccounts = JsonConvert.DeserializeObject<List<KeyValuePair<string, bool>>>(OfflineLinkedAccounts);
            if (linkedAccounts == null) return false;
            var account = linkedAccounts.Where(a => a.Key.Equals(accountId));
            if (account == null || !account.Any()) return false;
            // Only the first entry with a matching key is compared, so later duplicates for the
            // same id are ignored.
            if (account.ElementAt(0).Value.Equals(newState)) return false;
            return true;
        }

        /// <summary>
        /// Replaces the first entry for accountId with (accountId, newState). An id that is not
        /// already in the list is not added.
        /// </summary>
        public static void ChangeAccountState(string accountId, bool newState)
        {
            if (!string.IsNullOrEmpty(OfflineLinkedAccounts))
            {
                var linkedAccounts = JsonConvert.DeserializeObject<List<KeyValuePair<string, bool>>>(OfflineLinkedAccounts);
                if (linkedAccounts != null)
                {
                    var account = linkedAccounts.Where(a => a.Key.Equals(accountId));
                    if (account != null && account.Any())
                    {
                        // Removing and re-adding moves the entry to the end of the list. For
                        // example, [a1, b2] becomes [b2, a1] after changing a1.
                        linkedAccounts.Remove(account.ElementAt(0));
                        linkedAccounts.Add(new KeyValuePair<string, bool>(accountId, newState));
                    }
                    // Runs even when no entry matched, so the stored list is rewritten unchanged
                    // in that case.
                    OfflineLinkedAccounts = JsonConvert.SerializeObject(linkedAccounts);
                }
            }
        }

        #region Subscription

        /// <summary>
        /// Returns null when nothing is stored, not an empty list. With includeInactive false,
        /// entries whose State is InActive are dropped and every other state is kept.
        /// </summary>
        public static List<Subscription> GetSubscriptions(bool includeInactive)
        {
            if (string.IsNullOrEmpty(Subscriptions))
                return null;
            var subscriptionList = JsonConvert.DeserializeObject<List<Subscription>>(Subscriptions);
            if (!includeInactive)
            {
                return subscriptionList
                    .Where(s => !s.State.Equals(SubscriptionStateType.InActive)).ToList();
            }
            return subscriptionList;
        }

        /// <summary>
        /// Returns the first stored subscription for productId that is not InActive, or null when
        /// none matches or nothing is stored.
        /// </summary>
        public static Subscription GetSubscriptions(string productId)
        {
            if (string.IsNullOrEmpty(Subscriptions))
                return null;
            var subscriptionList = JsonConvert.DeserializeObject<List<Subscription>>(Subscriptions);
            return subscriptionList
                .FirstOrDefault(s => s.ProductId.Equals(productId) && !s.State.Equals(SubscriptionStateType.InActive));
        }

        /// <summary>
        /// Tuple meaning: Item1 is whether a non-inactive subscription exists, Item2 is whether it
        /// is Active, Item3 is the whole days until it expires (only when Active, otherwise 0), and
        /// Item4 is a status message. Only the first non-inactive subscription in stored order is
        /// considered.
        /// </summary>
        public static Tuple<bool, bool, int,string> IsSubscribed()
        {
            if (string.IsNullOrEmpty(Subscriptions)) return new Tuple<bool, bool, int, string>(false, false, 0, null);
            var subscription = GetSubscriptions(false).FirstOrDefault();
            if (subscription == null) return new Tuple<bool, bool, int, string>(false, false, 0, null);
            if (!subscription.State.Equals(SubscriptionStateType.Active))
                return new Tuple<bool, bool, int, string>(true, false, 0,
                    $"Subscription {subscription.SubscriptionId} is {subscription.State}");
            // Compares calendar dates only. For example, ExpiresOn at 23:00 three days ahead minus
            // today's date gives 3. A subscription whose expiry date has already passed gives a
            // negative count.
            var days = (int)(subscription.ExpiresOn.Date - DateTime.UtcNow.Date).Days;
            return new Tuple<bool, bool, int, string>(true,true, days,
                $"Subscription {subscription.SubscriptionId} is {subscription.State}");
        }

        /// <summary>
        /// Looks at the same first non-inactive subscription as IsSubscribed, but compares the full
        /// timestamp. An Active subscription whose ExpiresOn has passed counts as expired even if
        /// its State was never updated.
        /// </summary>
        public static bool IsSubscriptionExpiredOrCancelled()
        {
            if (string.IsNullOrEmpty(Subscriptions)) return false;
            var subscription = GetSubscriptions(false).FirstOrDefault();
            if (subscription == null) return false;
            switch (subscription.State)
            {
                case SubscriptionStateType.Active:
                    // Example: ExpiresOn at 10:00 UTC today and a check at 10:01 gives true, while
                    // IsSubscribed would still report 0 days and Active.
                    if (subscription.ExpiresOn <= DateTime.UtcNow)
                        return true;
                    break;
                case SubscriptionStateType.Cancelled:
                    return true;
                case SubscriptionStateType.Expired:
                    return true;
                case SubscriptionStateType.InActive:
                    return true;
                // Any state not listed above counts as neither expired nor cancelled.
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Stamps userId onto every subscription in the caller's list before storing it, so the
        /// passed objects are changed in place. Returns true or throws; it never returns false.
        /// </summary>
        public static bool SaveSubscriptions(string userId, List<Subscription> subscriptions)
        {
            if (string.IsNullOrEmpty(userId)) throw new Exception("User Id is required");
            if (subscriptions == null) throw new Exception("Subscription is required");
            foreach (var subscription in subscriptions)
            {
                subscription.UserId = userId;
            }
            // Through SyncSubscriptions, an empty list leaves the stored subscriptions as they
            // were instead of clearing them.
            SyncSubscriptions(subscriptions);
            return true;
        }

        /// <summary>
        /// Sets UserId on the given object and merges it into the stored list. It returns true or
        /// throws.
        /// </summary>
        public static bool UpdateSubscription(string userId, Subscription subscription)
        {
            if (string.IsNullOrEmpty(userId)) throw new Exception("User Id is required");
            if (subscription == null) throw new Exception("Subscription is required");
            subscription.UserId = userId;
            // SyncSubscription only acts when some subscriptions are already stored. With nothing
            // stored, this update is not persisted.
            SyncSubscription(subscription);
            return true;
        }


        /// <summary>
        /// The only path that clears the key. An empty list passed to SaveSubscriptions does not
        /// clear it.
        /// </summary>
        public static bool ClearSubscription()
        {
            Subscriptions = null;
            return true;
        }

        #endregion

        #region

        static void SyncSubscriptions(List<Subscription> subscriptions)
        {
            if (subscriptions == null) throw new Exception("Subscription is required");
            // Requires at least one element. A count of zero skips the write without raising an
            // error.
            if (subscriptions.Count>0)
            {
                Subscriptions = JsonConvert.SerializeObject(subscriptions);
            }
        }

        /// <summary>
        /// Merges one subscription into the stored list and rewrites it.
        /// </summary>
        static void SyncSubscription(Subscription subscription)
        {
            if (subscription == null) throw new Exception("Subscription is required");
            if (!string.IsNullOrEmpty(Subscriptions))
            {
                var records = JsonConvert.DeserializeObject<List<Subscription>>(Subscriptions);
                // The user check is over the whole list. If any record belongs to this user, the
                // record replaced is the first one with the same ProductId, whatever user that
                // record carries.
                if (records.Any(s => s.UserId.Equals(subscription.UserId)))
                {
                    var record = records.FirstOrDefault(s => s.ProductId.Equals(subscription.ProductId));
                    // If no record has that ProductId, record is null, List.Remove returns false
                    // and the list is unchanged, so the subscription is simply appended.
                    records.Remove(record);
                    records.Add(subscription);
                }
                else
                {
                    records.Add(subscription);
                }
                Subscriptions = JsonConvert.SerializeObject(records);
            }
        }

        #endregion

        #region Scheme

        public static string SchemeName
        {
            get => Encryption.DecryptAes(Settings.GetValueOrDefault("SchemeName", "Free"));
            set => Settings.AddOrUpdateValue("SchemeName", Encryption.EncryptAes(value));
        }

        public static int MaxAccounts
        {
            // MaxAccounts and MaxBudgets read -1 until UpdateScheme has written a scheme, so
            // callers see -1 as the value for an unset scheme.
            get => Settings.GetValueOrDefault("MaxAccounts", -1);
            set => Settings.AddOrUpdateValue("MaxAccounts", value);
        }

        public static int MaxBudgets
        {
            get => Settings.GetValueOrDefault("MaxBudgets", -1);
            set => Settings.AddOrUpdateValue("MaxBudgets", value);
        }
        public static bool ShowAds
        {
            // ShowAds and ShowSponsorAds default to true before any scheme is stored.
            get => Settings.GetValueOrDefault("ShowAds", true);
            set => Settings.AddOrUpdateValue("ShowAds", value);
        }
        public static bool ShowSponsorAds
        {
            get => Settings.GetValueOrDefault("ShowSponsorAds", true);
            set => Settings.AddOrUpdateValue("ShowSponsorAds", value);
        }

        /// <summary>
        /// Copies the scheme's name, limits and ad flags into the settings above.
        /// </summary>
        public static void UpdateScheme(SubscriptionSchemeViewModel subscriptionScheme)
        {
            try
            {
                // These throws are caught just below. A null scheme or an empty name therefore
                // leaves every scheme setting as it was, and the caller gets no signal.
                if (subscriptionScheme == null) throw new Exception("Scheme is required");
                if (string.IsNullOrEmpty(subscriptionScheme.Name)) throw new Exception("Name is required");
                // Written one key at a time. A failure partway through leaves the earlier keys
                // updated and the later ones unchanged.
                SchemeName = subscriptionScheme.Name;
                MaxAccounts = subscriptionScheme.Accounts;
                MaxBudgets = subscriptionScheme.Budgets;
                ShowAds = subscriptionScheme.ShowAds;
                ShowSponsorAds = subscriptionScheme.ShowSponsorAds;
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion

        #region UserPin
        /// <summary>
        /// True only when a stored entry's decrypted email equals email and its decrypted PIN
        /// equals pin, both compared as exact, case-sensitive strings. Empty arguments throw to the
        /// caller, unlike PinExists and SavePin, which catch.
        /// </summary>
        public static bool LoginPin(string email, string pin)
        {
            if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
            if (string.IsNullOrEmpty(pin)) throw new Exception("Request failed");
            var pinInformation = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(Pin))
            {
                return false;
            }
            else
            {
                // Every lookup decrypts each stored key in turn. Any and then FirstOrDefault walk
                // the list twice, so the cost grows with the number of stored emails.
                pinInformation = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(Pin);
                if (pinInformation != null && pinInformation.Count > 0)
                {
                    if (pinInformation.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                    {
                        var record = pinInformation.FirstOrDefault(p => Encryption.DecryptAes(p.Key).Equals(email));
                        var savedpin = Encryption.DecryptAes(record.Value);
                        return savedpin.Equals(pin);
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reports whether any PIN is stored for email. Every failure, including its own
        /// empty-email check, is sent to Crashes.TrackError and returned as false.
        /// </summary>
        public static bool PinExists(string email)
        {
            try
            {
                if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
                var pinInformation = new List<KeyValuePair<string, string>>();
                if (string.IsNullOrEmpty(Pin))
                {
                    return false;
                }
                else
                {
                    pinInformation = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(Pin);
                    if (pinInformation != null && pinInformation.Count > 0)
                    {
                        if (pinInformation.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }
        /// <summary>
        /// Keeps one PIN per email. An existing entry for the email is removed and a fresh pair is
        /// appended, so re-saving moves that email to the end of the list.
        /// </summary>
        public static void SavePin(string email, string pin)
        {
            try
            {
                if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
                if (string.IsNullOrEmpty(pin)) throw new Exception("Request failed");
                var pinInformation = new List<KeyValuePair<string, string>>();
                // All branches below end at the same single write of the complete list.
                if (string.IsNullOrEmpty(Pin))
                {
                    pinInformation.Add(new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(pin)));
                }
                else
                {
                    pinInformation = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(Pin);
                    if (pinInformation != null)
                    {
                        if (pinInformation.Count > 0)
                        {
                            if (pinInformation.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                            {
                                var record = pinInformation.FirstOrDefault(p => Encryption.DecryptAes(p.Key).Equals(email));
                                pinInformation.Remove(record);
                                pinInformation.Add(new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(pin)));
                            }
                            else
                            {
                                pinInformation.Add(new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(pin)));
                            }
                        }
                        else
                        {
                            pinInformation.Add(new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(pin)));
                        }
                    }
                    else
                    {
                        // Covers stored content that deserializes to null; it starts a new
                        // one-entry list.
                        pinInformation = new List<KeyValuePair<string, string>>
                            {new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(pin))};
                    }
                }
                Pin = JsonConvert.SerializeObject(pinInformation);
            }
            catch (Exception e)
            {
                // Failures, including empty arguments, are reported to Crashes and swallowed, so
                // the caller cannot tell that the PIN was not saved.
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Removes the first PIN entry for email. The list is written back even when no entry
        /// matched, and an empty list is still stored as an empty array.
        /// </summary>
        public static void ClearPin(string email)
        {
            try
            {
                if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
                var pinInformation = new List<KeyValuePair<string, string>>();
                if (!string.IsNullOrEmpty(Pin))
                {
                    pinInformation = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(Pin);
                    if (pinInformation != null && pinInformation.Count > 0)
                    {
                        if (pinInformation.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                        {
                            var record = pinInformation.FirstOrDefault(p => Encryption.DecryptAes(p.Key).Equals(email));
                            pinInformation.Remove(record);
                        }
                        Pin = JsonConvert.SerializeObject(pinInformation);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion

        #region UserDevice
        /// <summary>
        /// Same matching as LoginPin but against UserDevices. Only the first entry for email is
        /// compared, so with entries (a, d1) and (a, d2), LoginDevice(a, d2) compares against d1
        /// and returns false.
        /// </summary>
        public static bool LoginDevice(string email, string device)
        {
            if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
            if (string.IsNullOrEmpty(device)) throw new Exception("Request failed");
            var userDevices = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(UserDevices))
            {
                return false;
            }
            else
            {
                userDevices = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(UserDevices);
                if (userDevices != null && userDevices.Count > 0)
                {
                    if (userDevices.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                    {
                        var record = userDevices.FirstOrDefault(p => Encryption.DecryptAes(p.Key).Equals(email));
                        var savedDevice = Encryption.DecryptAes(record.Value);
                        return savedDevice.Equals(device);
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike PinExists, it has no catch: an empty email throws to the caller.
        /// </summary>
        public static bool DeviceExists(string email)
        {
            if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
            var userDevices = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(UserDevices))
            {
                return false;
            }
            else
            {
                userDevices = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(UserDevices);
                if (userDevices != null && userDevices.Count > 0)
                {
                    if (userDevices.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the decrypted device id of the first entry for email, or null when nothing
        /// matches or nothing is stored.
        /// </summary>
        public static string GetDeviceByEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
            var userDevices = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(UserDevices))
            {
                return null;
            }
            else
            {
                userDevices = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(UserDevices);
                if (userDevices != null && userDevices.Count > 0)
                {
                    if (userDevices.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                    {
                        var record = userDevices.FirstOrDefault(p => Encryption.DecryptAes(p.Key).Equals(email));
                        return Encryption.DecryptAes(record.Value);
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Entries are keyed by device id, not email: one device id belongs to at most one email,
        /// while one email can gain several device entries.
        /// </summary>
        public static void SaveDevice(string email, string deviceId)
        {
            try
            {
                if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
                if (string.IsNullOrEmpty(deviceId)) throw new Exception("Request failed");
                var userDevices = new List<KeyValuePair<string, string>>();
                if (string.IsNullOrEmpty(UserDevices))
                {
                    userDevices.Add(new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(deviceId)));
                }
                else
                {
                    userDevices = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(UserDevices);
                    if (userDevices != null)
                    {
                        if (userDevices.Count > 0)
                        {
                            // Looks up by decrypted device id. A device already stored for the
                            // same email leaves the list unchanged.
                            if (userDevices.Any(p => Encryption.DecryptAes(p.Value).Equals(deviceId)))
                            {
                                var record = userDevices.FirstOrDefault(p => Encryption.DecryptAes(p.Value).Equals(deviceId));
                                // When the device is stored under another email, its entry is
                                // moved to this email and appended at the end.
                                if (!Encryption.DecryptAes(record.Key).Equals(email)) //if the device exists, But for some other user then remove it.
                                {
                                    userDevices.Remove(record);
                                    userDevices.Add(new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(deviceId)));
                                }
                            }
                            else
                            {
                                // A new device id is always appended, even if this email already
                                // has other devices.
                                userDevices.Add(new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(deviceId)));
                            }
                        }
                        else
                        {
                            userDevices = new List<KeyValuePair<string, string>>
                            {new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(deviceId))};
                        }
                    }
                    else
                    {
                        userDevices = new List<KeyValuePair<string, string>>
                            {new KeyValuePair<string, string>(Encryption.EncryptAes(email), Encryption.EncryptAes(deviceId))};
                    }
                }
                // Any exception in this method is discarded without reporting, so a failed save
                // leaves UserDevices as it was.
                UserDevices = JsonConvert.SerializeObject(userDevices);
            }
            catch (Exception)
            {
                //ignored
            }
        }
        /// <summary>
        /// Removes only the first device entry for email, so other devices saved for the same email
        /// remain. An empty email throws to the caller.
        /// </summary>
        public static void ClearDevice(string email)
        {
            if (string.IsNullOrEmpty(email)) throw new Exception("Request failed");
            var userDevices = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrEmpty(UserDevices))
            {
                userDevices = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(UserDevices);
                if (userDevices != null && userDevices.Count > 0)
                {
                    if (userDevices.Any(p => Encryption.DecryptAes(p.Key).Equals(email)))
                    {
                        var record = userDevices.FirstOrDefault(p => Encryption.DecryptAes(p.Key).Equals(email));
                        userDevices.Remove(record);
                    }
                    // Written back even when no entry matched, which rewrites the same list.
                    UserDevices = JsonConvert.SerializeObject(userDevices);
                }
            }
        }
        #endregion
    }
}
