/*
 * Budget data classes. BudgetVm stores Accounts and Categories as JSON strings of ids, and every
 * set parses them into ListAccount and ListCategory, which are excluded from JSON so only the
 * strings are serialized. Statistics carries the threshold, current value and period details, and
 * SummaryVM has no members.
 */
using BrareRix.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrareRix.ViewModels.Data
{
    public class SummaryVM
    {
        public SummaryVM()
        {

        }

    }

    public class BudgetVm
    {
        private string mAccounts;
        private string mCategories;

        public BudgetVm()
        {

        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Accounts
        {
            get
            {
                return mAccounts;
            }

            set
            {
                mAccounts = value;

                // A null or empty string gives an empty list; otherwise the text must be a JSON
                // array of integers, so "[3,7]" gives 3 and 7, and malformed text makes the setter
                // throw.
                ListAccount = string.IsNullOrEmpty(value)
                    ? new List<long>()
                    : JsonConvert.DeserializeObject<List<long>>(value);
            }
        }

        /// <summary>
        /// Assigning the list directly does not update Accounts, which is what gets serialized.
        /// </summary>
        [JsonIgnore]
        public List<long> ListAccount { get; set; }

        public string Categories
        {
            get
            {
                return mCategories;
            }

            set
            {
                mCategories = value;

                ListCategory = string.IsNullOrEmpty(value)
                    ? new List<long>()
                    : JsonConvert.DeserializeObject<List<long>>(value);
            }
        }

        [JsonIgnore]
        public List<long> ListCategory { get; set; }

        /// <summary>
        /// Starts as a new instance, so it is non-null unless set to null.
        /// </summary>
        public Statistics Statistics { get; set; } = new Statistics();

        [JsonIgnore]
        public ModelAction Action { get; set; }
    }

    public class Statistics
    {
        public decimal ThresholdValue { get; set; }

        public decimal CurrentValue { get; set; }

        public DateTime StartDate { get; set; }

        public string DurationLabel { get; set; }

        public double Consumption { get; set; }
    }
}
