/*
 * Three shapes of dream data. DreamVm holds typed values, nullable timestamps and completion
 * state. DreamDashboardVm keeps Cost and TargetDate as strings and adds AvailableBy.
 * DreamPriorityVm pairs only an id with a priority.
 */
using System;

namespace BrareRix.ViewModels
{
    public class DreamVm
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public decimal Cost { get; set; }
        public DateTime TargetDate { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
        public string EmailId { get; set; }
        public int Priority { get; set; }
        public DateTime? CompletedOn { get; set; }
        public bool IsComplete { get; set; }
    }

    public class DreamDashboardVm
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Cost { get; set; }
        public string TargetDate { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string AvailableBy { get; set; }
        public int Priority { get; set; }
    }

    public class DreamPriorityVm
    {
        public int Id { get; set; }
        public int Priority { get; set; }
    }
}
