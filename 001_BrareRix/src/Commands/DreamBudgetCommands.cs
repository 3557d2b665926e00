/*
 * Request bodies for dream and budget calls: the inputs for a saving suggestion, a change of one
 * dream's priority, and records of which notification percentages have been reached.
 */
using System;
using System.Collections.Generic;
using BrareRix.Models;

namespace BrareRix.Commands
{
    public class GetSuggestedSavingsCommand
    {
        /// <summary>
        /// With DreamValue and Frequency this is all that is sent for a suggestion, and
        /// GetSuggestedSavingsResponse answers with an amount per Frequency period.
        /// </summary>
        public DateTime DreamTargetDate { get; set; }
        public decimal DreamValue { get; set; }
        public IncomeRecurrance Frequency { get; set; }
    }

    public class ChangeDreamPriorityCommand
    {
        public DreamPriorityModel Dream { get; set; }
    }

    public class DreamPriorityModel
    {
        public int Id { get; set; }
        public int NewPriority { get; set; }
        public int OldPriority { get; set; }
    }

    /// <summary>
    /// Notified percentage to dream id.
    /// </summary>
    public class MarkDreamsNotifiedCommand
    {
        public Dictionary<double, int> NotifiedDreams { get; set; }
    }

    /// <summary>
    /// Notified percentage to budget id.
    /// </summary>
    public class MarkBudgetNotifiedCommand
    {
        public Dictionary<double, string> NotifiedBudgets { get; set; }
    }
}
