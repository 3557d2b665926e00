/*
 * Checks AppSettings storage through its public calls. PINs are saved, replaced and cleared per
 * email, and the saved settings files must not keep an email once its PIN is gone. Subscriptions
 * saved for a user read back with or without the inactive ones, report the active one's state, and
 * are gone after ClearSubscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrareRix.Helper;
using BrareRix.Models;
using Plugin.Settings;
using Xunit;

namespace BrareRix.Tests
{
    public class AppSettingsTests
    {
        [Fact]
        public void SavedPinLogsInOnlyWithTheRightPinForItsEmail()
        {
            AppSettings.SavePin("ann@example.com", "1234");
            AppSettings.SavePin("bob@example.com", "9999");
            // A second PIN for the same email replaces the first, so 1234 must fail afterwards
            // while Bob's PIN is untouched.
            AppSettings.SavePin("ann@example.com", "4321");

            Assert.True(AppSettings.PinExists("ann@example.com"));
            Assert.False(AppSettings.PinExists("carl@example.com"));
            Assert.True(AppSettings.LoginPin("ann@example.com", "4321"));
            Assert.False(AppSettings.LoginPin("ann@example.com", "1234"));
            Assert.True(AppSettings.LoginPin("bob@example.com", "9999"));

            // A PIN set after the only one was cleared (an account deleted) is kept.
            CrossSettings.Current.AddOrUpdateValue("Pin", string.Empty);
            // Carl starts with no PIN; saving, clearing and saving again must leave only the
            // newest PIN working.
            AppSettings.SavePin("carl@example.com", "5555");
            AppSettings.ClearPin("carl@example.com");
            AppSettings.SavePin("carl@example.com", "6666");
            Assert.True(AppSettings.LoginPin("carl@example.com", "6666"));
            // Ann's PINs were dropped when the stored Pin value was emptied, so no file in the
            // settings folder may still contain her email.
            foreach (var file in Directory.GetFiles(Environment.GetEnvironmentVariable("BRARERIX_SETTINGS_DIR")))
            {
                Assert.DoesNotContain("ann@example.com", File.ReadAllText(file));
            }
        }

        [Fact]
        public void StoredSubscriptionsReadBackWithoutInactiveOnes()
        {
            // Ten days past today's UTC date, so IsSubscribed below should count exactly 10 days.
            var expires = DateTime.UtcNow.Date.AddDays(10);
            AppSettings.SaveSubscriptions("user-1", new List<Subscription>
            {
                new Subscription { Name = "Premium", ProductId = "premium", SubscriptionId = "s1", State = SubscriptionStateType.Active, ExpiresOn = expires },
                new Subscription { Name = "Old", ProductId = "old", SubscriptionId = "s0", State = SubscriptionStateType.InActive }
            });

            // Passing true includes the inactive subscription, giving 2; false leaves only the
            // active one, which carries the user id it was saved under.
            Assert.Equal(2, AppSettings.GetSubscriptions(true).Count);
            var active = Assert.Single(AppSettings.GetSubscriptions(false));
            Assert.Equal("user-1", active.UserId);
            Assert.Equal(expires, active.ExpiresOn);
            // Looking up "old", the inactive subscription's product id, must give null rather than
            // the inactive entry.
            Assert.Null(AppSettings.GetSubscriptions("old"));
            // Expects true, true, the 10 days set above and a message naming s1 and its state.
            Assert.Equal(Tuple.Create(true, true, 10, "Subscription s1 is Active"), AppSettings.IsSubscribed());

            AppSettings.ClearSubscription();
            // After clearing, the read gives null, not an empty list.
            Assert.Null(AppSettings.GetSubscriptions(true));
        }
    }
}
