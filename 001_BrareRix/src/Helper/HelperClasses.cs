using System;
using System.Collections.Generic;
using BrareRix.Models;
using Xamarin.Forms;

namespace BrareRix.Helper
{
    public static class HelperClasses
    {
        /// <summary>
        /// The colours that charts give their categories, in turn.
        /// </summary>
        public static readonly IList<Color> ChartColors = new List<Color>
        {
            Color.FromHex("#29ABDF"), Color.FromHex("#F6416C"), Color.FromHex("#00B8A9"), Color.FromHex("#FFDE7D"),
            Color.FromHex("#8E6FD8"), Color.FromHex("#18D17B"), Color.FromHex("#FF9A3C"), Color.FromHex("#637188")
        };

        /// <summary>
        /// The period that the potential is worked out for ends on the last credit date and spans
        /// one recurrence before it, the same span that GetFromDate gives.
        /// </summary>
        public static string GetPotentialSummary(DateTime lastCreditDate, IncomeRecurrance recurrance)
        {
            var from = DateTime.Parse(GetFromDate(lastCreditDate, recurrance));
            return string.Format("Potential per {0}, from {1} to {2}", recurrance.GetString(), GetDayText(from), GetDayText(lastCreditDate));
        }

        public static string GetPotentialSummary(this IncomeRecurrance recurrance, string prefix)
        {
            return string.Format("{0} {1}", prefix, recurrance.GetString());
        }

        public static string GetFromDate(DateTime lastCreditDate, IncomeRecurrance recurrance)
        {
            return lastCreditDate.AddDays(-recurrance.GetDays()).ToYodleeDateString();
        }

        public static Color GetColor(this IList<Color> colors, int index)
        {
            return colors[index % colors.Count];
        }

        /// <summary>
        /// The scheme's name, and a line on the stored subscription or, with none, the scheme's
        /// limits.
        /// </summary>
        public static KeyValuePair<string, string> GetSubscriptionDetails()
        {
            var subscribed = AppSettings.IsSubscribed();
            string description;
            if (!subscribed.Item1)
            {
                description = string.Format("{0} accounts, {1} budgets", AppSettings.MaxAccounts, AppSettings.MaxBudgets);
            }
            else if (subscribed.Item2)
            {
                description = string.Format("{0} days left", subscribed.Item3);
            }
            else
            {
                description = subscribed.Item4;
            }
            return new KeyValuePair<string, string>(AppSettings.SchemeName, description);
        }

        /// <summary>
        /// The number of saving periods that cover the shortfall, rounded up; none when nothing is
        /// short.
        /// </summary>
        public static int GetPeriod(decimal shortfall, decimal savingPerPeriod)
        {
            if (shortfall <= 0)
            {
                return 0;
            }
            return (int)Math.Ceiling(shortfall / savingPerPeriod);
        }

        public static DateTime GetAvailableDate(DateTime lastCreditDate, IncomeRecurrance recurrance, int periods)
        {
            return lastCreditDate.AddDays(recurrance.GetDays() * periods);
        }

        /// <summary>
        /// The span from one date to a later one, in days under a month and in months with one
        /// decimal after that.
        /// </summary>
        public static string GetDecimalDifference(DateTime from, DateTime to)
        {
            var days = (to - from).TotalDays;
            if (days < IncomeRecurrance.Monthly.GetDays())
            {
                return string.Format("{0} days", (int)Math.Ceiling(days));
            }
            return string.Format("{0:0.#} months", days / IncomeRecurrance.Monthly.GetDays());
        }

        private static string GetDayText(DateTime date)
        {
            return string.Format("{0}{1} {2:MMM}", date.Day, date.Day.ToString().GetSuffix(), date);
        }
    }
}
