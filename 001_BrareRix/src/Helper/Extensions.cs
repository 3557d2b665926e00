/*
 * Stateless extension and helper methods that turn app values into display text or other simple
 * forms: income recurrences into day counts and labels, currency codes into symbols, version
 * strings into number pairs, colours into hex, string lists into joined text, dates into
 * year-month-day strings, day numbers into ordinal suffixes and amounts into compact K/M/B text.
 * No state is shared and no call order is needed; each method works only from its argument. Only
 * the ToShortString overloads catch errors, reporting them to App Center Crashes and falling back
 * to plain ToString.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AppCenter.Crashes;
using BrareRix.Models;
using BrareRix.ViewModels;
using Xamarin.Forms;

namespace BrareRix.Helper
{
    public static class Extensions
    {
        /// <summary>
        /// Maps a recurrence to an approximate period length in days, with months taken as 30 and
        /// quarters as 90; any value not listed also yields 30.
        /// </summary>
        public static int GetDays(this IncomeRecurrance incomeRecurrance)
        {
            switch (incomeRecurrance)
            {
                case IncomeRecurrance.Weekly:
                    return 7;
                case IncomeRecurrance.Fortnightly:
                    return 14;
                case IncomeRecurrance.Monthly:
                    return 30;
                case IncomeRecurrance.Quarterly:
                    return 90;
                default:
                    return 30;
            }
        }

        /// <summary>
        /// Gives the singular noun for a recurrence, for use in text such as "per week"; unlisted
        /// values fall back to "month", matching the 30-day default of GetDays.
        /// </summary>
        public static string GetString(this IncomeRecurrance incomeRecurrance)
        {
            switch (incomeRecurrance)
            {
                case IncomeRecurrance.Weekly:
                    return "week";
                case IncomeRecurrance.Fortnightly:
                    return "fortnight";
                case IncomeRecurrance.Monthly:
                    return "month";
                case IncomeRecurrance.Quarterly:
                    return "quarter";
                default:
                    return "month";
            }
        }

        /// <summary>
        /// AUD, USD and any other code, including null (which matches no case), give "$"; only INR
        /// gives "Rs".
        /// </summary>
        public static string GetCurrencySymbol(this string currency)
        {
            switch(currency)
            {
                case "AUD":
                    return "$";
                case "USD":
                    return "$";
                case "INR":
                    return "Rs";
                default:
                    return "$";
            }
        }

        /// <summary>
        /// Splits at the last dot, so "1.2.3" gives Key 1.2 (parsed with invariant culture) and
        /// Value 3; null or empty gives (0, 0). Input without a dot makes LastIndexOf return -1 and
        /// Substring throw, and non-numeric parts make Parse throw.
        /// </summary>
        public static KeyValuePair<double, int> SplitVersionNumber(this string versionFromFile)
        {
            if (string.IsNullOrEmpty(versionFromFile))
            {
                return new KeyValuePair<double, int>(0, 0);
            }

            var part1 = versionFromFile.Substring(0, versionFromFile.LastIndexOf('.'));
            var part2 = versionFromFile.Substring(versionFromFile.LastIndexOf('.') + 1);

            return new KeyValuePair<double, int>(double.Parse(part1, CultureInfo.InvariantCulture), int.Parse(part2));
        }

        /// <summary>
        /// Colour channels are 0 to 1 and scaled to 0 to 255, then written as #AARRGGBB with alpha
        /// first; opaque red gives "#FFFF0000".
        /// </summary>
        public static string GetHexString(this Color color)
        {
            int red = (int)(color.R * 255);
            int green = (int)(color.G * 255);
            int blue = (int)(color.B * 255);
            int alpha = (int)(color.A * 255);

            return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue);
        }

        /// <summary>
        /// Null or empty input gives a generic retry message. Otherwise each error is preceded by a
        /// newline and all but the last are also followed by one, so ["a", "b"] gives "\na\n\nb".
        /// </summary>
        public static string ListToString(IList<string> errors)
        {
            if (errors == null || errors.Count == 0)
            {
                return "An error occured, retry";
            }

            var sb = new StringBuilder();
            for (int i = 0; i < errors.Count; i++)
            {
                sb.Append("\n");
                sb.Append(errors[i]);
                if (i < errors.Count - 1) { sb.Append("\n"); }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats as year-month-day with digits only, e.g. 5 March 2021 gives "2021-03-05".
        /// </summary>
        public static string ToYodleeDateString(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Parses with the current culture before formatting, so text that culture cannot read
        /// throws FormatException.
        /// </summary>
        public static string ToYodleeDateString(this string date)
        {
            return DateTime.Parse(date).ToYodleeDateString();
        }

        /// <summary>
        /// Numbers 11 to 20 keep "th"; outside that range the last digit decides, so "1" gives
        /// "st", "22" gives "nd", "13" gives "th" and "104" gives "th". The day must parse as an
        /// integer or int.Parse throws.
        /// </summary>
        public static String GetSuffix(this string day)
        {
            string suffix = "th";

            if (int.Parse(day) < 11 || int.Parse(day) > 20)
            {
                day = day.ToCharArray()[day.ToCharArray().Length - 1].ToString();
                switch (day)
                {
                    case "1":
                        suffix = "st";
                        break;
                    case "2":
                        suffix = "nd";
                        break;
                    case "3":
                        suffix = "rd";
                        break;
                }
            }

            return suffix;
        }

        /// <summary>
        /// Joins the items with a newline between each pair and none at the ends; null or empty
        /// lists give an empty string.
        /// </summary>
        public static string ReturnAsString(this List<string> lst)
        {
            if (lst == null)
            {
                return string.Empty;
            }
            if (lst.Count == 0)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();

            for (int i = 0; i < lst.Count; i++)
            {
                sb.Append(lst[i]);
                if (i < lst.Count - 1) { sb.Append("\n"); }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same joining as ReturnAsString but with a bare comma and no spaces, e.g. ["a", "b"]
        /// gives "a,b".
        /// </summary>
        public static string ReturnCommaSeparatedString(this List<string> lst)
        {
            if (lst == null)
            {
                return string.Empty;
            }
            if (lst.Count == 0)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();

            for (int i = 0; i < lst.Count; i++)
            {
                sb.Append(lst[i]);
                if (i < lst.Count - 1) { sb.Append(","); }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Convert number to a string.
        /// </summary>
        /// <param name="num">Number to convert.</param>
        public static string ToShortString(this decimal num)
        {
            // Works on the absolute value and prefixes "-" afterwards. Under 1000 the number is
            // printed as is; 2500 gives "2.5K" and 1234567 gives "1.23M", with at most two
            // decimals in the current culture's format.
            try
            {
                bool neg = num < 0;
                var tempnum = Math.Abs(Convert.ToDouble(num));
                if (tempnum > 0)
                {
                    var factor = Math.Pow(10, (int)Math.Max(0, Math.Log10(tempnum) - 2));
                    tempnum = (tempnum / factor) * factor;
                }
                if (tempnum < 1000)
                {
                    return neg ? "-" + tempnum.ToString() : tempnum.ToString();
                }
                if (tempnum < 1000000)
                {
                    return neg ? "-" + (tempnum / 1000).ToString("0.##") + "K" : (tempnum / 1000).ToString("0.##") + "K";
                }
                if (tempnum < 1000000000)
                {
                    return neg ? "-" + (tempnum / 1000000).ToString("0.##") + "M" : (tempnum / 1000000).ToString("0.##") + "M";
                }
                if (tempnum >= 1000000000 | tempnum <= 1000000000)
                {
                    return neg ? "-" + (tempnum / 1000000000).ToString("0.##") + "B" : (tempnum / 1000000000).ToString("0.##") + "B";
                }
                return neg ? "-" + tempnum.ToString("#,0") : tempnum.ToString("#,0");
            }
            catch (Exception e)
            {
                // Any exception is reported to App Center and the unformatted value is returned,
                // so callers always get text.
                Crashes.TrackError(e);
                return num.ToString();
            }
        }

        /// <summary>
        /// Same thresholds and output as the decimal overload, e.g. -2500.0 gives "-2.5K".
        /// </summary>
        public static string ToShortString(this double num)
        {
            try
            {
                bool neg = num < 0;
                var tempnum = Math.Abs(num);
                if (tempnum > 0)
                {
                    var factor = Math.Pow(10, (int)Math.Max(0, Math.Log10(tempnum) - 2));
                    tempnum = (tempnum / factor) * factor;
                }
                if (tempnum < 1000)
                {
                    return neg ? "-" + tempnum.ToString() : tempnum.ToString();
                }
                if (tempnum < 1000000)
                {
                    return neg ? "-" + (tempnum / 1000).ToString("0.##") + "K" : (tempnum / 1000).ToString("0.##") + "K";
                }
                if (tempnum < 1000000000)
                {
                    return neg ? "-" + (tempnum / 1000000).ToString("0.##") + "M" : (tempnum / 1000000).ToString("0.##") + "M";
                }
                if (tempnum >= 1000000000 | tempnum <= 1000000000)
                {
                    return neg ? "-" + (tempnum / 1000000000).ToString("0.##") + "B" : (tempnum / 1000000000).ToString("0.##") + "B";
                }
                return neg ? "-" + tempnum.ToString("#,0") : tempnum.ToString("#,0");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return num.ToString();
            }
        }

        /// <summary>
        /// Truncates toward zero rather than flooring, so RoundDown(2.567, 2) gives 2.56 and
        /// RoundDown(-2.567, 2) gives -2.56.
        /// </summary>
        public static double RoundDown(double value, int digits)
        {
            var decPlace = Math.Pow(10, digits);
            var result = Math.Truncate(value * decPlace);
            return result / decPlace;
        }

        /// <summary>
        /// Convert.ToDecimal throws OverflowException for NaN, infinity or values outside the
        /// decimal range.
        /// </summary>
        public static decimal ToDecimal(this double input)
        {
            return Convert.ToDecimal(input);
        }

        /// <summary>
        /// Builds (Id as text, IsActive) pairs in collection order; both null and empty collections
        /// yield null rather than an empty list, so callers must check for null.
        /// </summary>
        public static List<KeyValuePair<string, bool>> ToOfflineAccount(this ObservableCollection<LinkedAccountItemViewModel> linkedAccounts)
        {
            if (linkedAccounts == null)
            {
                return null;
            }
                
            if (linkedAccounts.Count > 0)
            {
                return linkedAccounts.Select(a => new KeyValuePair<string, bool>(a.Id.ToString(), a.IsActive)).ToList();
            }

            return null;
        }

        /// <summary>
        /// Returns the same day counts as GetDays, including the 30-day default for unlisted
        /// values.
        /// </summary>
        public static int ToDays(this IncomeRecurrance recurrance)
        {
            switch (recurrance)
            {
                case IncomeRecurrance.Weekly:
                    return 7;
                case IncomeRecurrance.Fortnightly:
                    return 14;
                case IncomeRecurrance.Monthly:
                    return 30;
                case IncomeRecurrance.Quarterly:
                    return 90;
                default:
                    return 30;
            }
        }
    }
}
