/*
 * Holds one dream goal for a list row. Setting Cost, RemainingCost, TargetDate or Percent also
 * fills in the matching display text. Calculate reads the available and saving amounts from the
 * shared cache service and derives the progress percent, the available-by date and the remaining
 * time. It then calls ChangeStatus, which picks the row's colours and icon names from IsCompleted,
 * IsHighestPriority, IsLinkedAccounts and the two dates. The row's commands only forward to
 * ParentViewModel when it is a DreamDashboardViewModel.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Services;
using Xamarin.Forms;

namespace BrareRix.ViewModels
{

    public class DreamItemViewModel : MvxViewModel
    {
        /// <summary>
        /// Used only to route the detail and link-account commands. Any other type makes those
        /// commands do nothing.
        /// </summary>
        public MvxViewModel ParentViewModel { get; set; }

        /// <summary>
        /// Read when Cost or RemainingCost is set, so set it first. Changing it later does not
        /// rebuild CostText or RemainingCostText.
        /// </summary>
        public string Currency { get; set; } = "$";
        #region Properties
        private string mTitle;
        public string Title
        {
            get { return mTitle; }
            set { SetProperty(ref mTitle, value); }
        }

        private bool mIsSelected;
        public bool IsSelected
        {
            get { return mIsSelected; }
            set { SetProperty(ref mIsSelected, value); }
        }

        private bool mShowLinkAccount;
        public bool ShowLinkAccount
        {
            get { return mShowLinkAccount; }
            set { SetProperty(ref mShowLinkAccount, value); }
        }

        /// <summary>
        /// These starting colours and the image names below match what UnSelect restores, so a new
        /// row starts in the unselected look.
        /// </summary>
        private Color mItemBackground = Color.FromHex("#FFFFFF");
        public Color ItemBackground
        {
            get { return mItemBackground; }
            set { SetProperty(ref mItemBackground, value); }
        }

        private Color mTitleTextColor = Color.FromHex("#637188");
        public Color TitleTextColor
        {
            get { return mTitleTextColor; }
            set { SetProperty(ref mTitleTextColor, value); }
        }

        private Color mLabelTextColor = Color.FromHex("#98A4B4");
        public Color LabelTextColor
        {
            get { return mLabelTextColor; }
            set { SetProperty(ref mLabelTextColor, value); }
        }

        private string mCostImage = "blackCost";
        public string CostImage
        {
            get { return mCostImage; }
            set { SetProperty(ref mCostImage, value); }
        }

        private string mTargetDateImage = "blackTargetDate";
        public string TargetDateImage
        {
            get { return mTargetDateImage; }
            set { SetProperty(ref mTargetDateImage, value); }
        }

        private string mAvailableImage = "blackAvailabe";
        public string AvailableImage
        {
            get { return mAvailableImage; }
            set { SetProperty(ref mAvailableImage, value); }
        }

        private DateTime mTargetDate;
        public DateTime TargetDate
        {
            get { return mTargetDate; }
            set
            {
                SetProperty(ref mTargetDate, value);
                // ToLocalTime treats a DateTime with Unspecified kind as UTC before converting it,
                // and "MMM dd" gives text such as "Mar 05".
                TargetDateText = value.ToLocalTime().ToString("MMM dd");
            }
        }

        private string mTargetDateText;
        public string TargetDateText
        {
            get { return mTargetDateText; }
            set { SetProperty(ref mTargetDateText, value); }
        }

        private decimal mCost;
        public decimal Cost
        {
            get { return mCost; }
            set
            {
                SetProperty(ref mCost, value);
                // ToShortString is an extension from the helper namespace, and its output follows
                // the currency prefix. The text is rebuilt only when Cost itself is set.
                CostText = Currency + value.ToShortString();
            }
        }

        private string mCostText = "$0";
        public string CostText
        {
            get { return mCostText; }
            set { SetProperty(ref mCostText, value); }
        }

        private decimal mRemainingCost;
        public decimal RemainingCost
        {
            get { return mRemainingCost; }
            set
            {
                SetProperty(ref mRemainingCost, value);
                RemainingCostText = Currency + value.ToShortString();
            }
        }

        private string mRemainingCostText = "$0";
        public string RemainingCostText
        {
            get { return mRemainingCostText; }
            set { SetProperty(ref mRemainingCostText, value); }
        }

        private string mArrowImage = "blackArrow";
        public string ArrowImage
        {
            get { return mArrowImage; }
            set { SetProperty(ref mArrowImage, value); }
        }

        public int Id { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string AvailableBy { get; set; }
        public int Priority { get; set; }
        public DateTime? CompleteDate { get; set; }
        public bool IsExpired { get; set; }
        public bool IsLinkedAccounts { get; set; }
        public decimal RealCost { get; set; }

        private int mPercent;
        public int Percent
        {
            get { return mPercent; }
            set
            {
                SetProperty(ref mPercent, value);
                // The text is rebuilt on every set, so 40 becomes "40%".
                PercentText = $"{Percent}%";
            }
        }

        private string mPercentText;
        public string PercentText
        {
            get { return mPercentText; }
            set { SetProperty(ref mPercentText, value); }
        }

        private DateTime mAvailableByDate;
        public DateTime AvailableByDate
        {
            get { return mAvailableByDate; }
            set { SetProperty(ref mAvailableByDate, value); }
        }

        private string mAvailableByDateText;
        public string AvailableByDateText
        {
            get { return mAvailableByDateText; }
            set { SetProperty(ref mAvailableByDateText, value); }
        }

        private string mRemainingTime;
        public string RemainingTime
        {
            get { return mRemainingTime; }
            set { SetProperty(ref mRemainingTime, value); }
        }

        private bool mIsHighestPriority;
        public bool IsHighestPriority
        {
            get { return mIsHighestPriority; }
            set { SetProperty(ref mIsHighestPriority, value); }
        }

        private bool mIsCompleted;
        public bool IsCompleted
        {
            get { return mIsCompleted; }
            set { SetProperty(ref mIsCompleted, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Restores the default white background, grey text and the "black" image variants, and
        /// clears IsSelected.
        /// </summary>
        public void UnSelect()
        {
            IsSelected = false;
            ItemBackground = Color.FromHex("#FFFFFF");
            TitleTextColor = Color.FromHex("#637188");
            LabelTextColor = Color.FromHex("#98A4B4");
            CostImage = "blackCost";
            TargetDateImage = "blackTargetDate";
            AvailableImage = "blackAvailabe";
            ArrowImage = "blackArrow";
        }

        /// <summary>
        /// Rows that are neither highest priority nor completed always get the unselected look,
        /// whatever their dates.
        /// </summary>
        public void ChangeStatus()
        {
            if (!IsHighestPriority && !IsCompleted)
            {
                UnSelect();
                return;
            }
            // A completed row gets #59D9A4. Otherwise #FFB6C1 is used when the available-by day
            // falls after the target day or no account is linked, and #59D9A4 in all other cases.
            // For example, AvailableByDate of DateTime.MaxValue, set when there are no savings, is
            // later than any target, so the row gets #FFB6C1.
            ItemBackground = IsCompleted ? Color.FromHex("#59D9A4")
                                            : AvailableByDate.Date > TargetDate.Date ? Color.FromHex("#FFB6C1")
                                                    : !IsLinkedAccounts ? Color.FromHex("#FFB6C1") : Color.FromHex("#59D9A4");
            // The same text colours and icon names are used for every highlighted row. Only the
            // background differs.
            TitleTextColor = Color.FromHex("#FFFFFF");
            LabelTextColor = Color.FromHex("#F5F5F5");
            CostImage = "cost";
            TargetDateImage = "targetDate";
            AvailableImage = "avaliableBy";
            ArrowImage = "arrow";
        }

        /// <summary>
        /// IsExpired is always reset to false here, and ChangeStatus runs at the end of every
        /// branch, so the visuals match the newly derived values.
        /// </summary>
        public void Calculate()
        {
            IsExpired = false;
            if (!IsCompleted)
            {
                // The link prompt shows exactly when no account is linked, but only for rows that
                // are not completed.
                ShowLinkAccount = !IsLinkedAccounts;
                if (IsLinkedAccounts)
                {
                    var cacheService = MvvmCross.Platform.Mvx.Resolve<ICacheService>();

                    // The covered test uses RealCost, while the percent and the remaining amount
                    // below use Cost. For example, with Cost 500, RealCost 500 and 200 available,
                    // Percent = 200/500*100 = 40 and RemainingCost = 300. Convert.ToInt32 rounds a
                    // decimal to the nearest integer, and exact halves go to the even number.
                    if (RealCost <= cacheService.AvailableAmount.ToDecimal())
                    {
                        // A covered goal counts as available today, with no remaining time shown.
                        Percent = 100;
                        AvailableByDate = DateTime.Now;
                        AvailableByDateText = AvailableByDate.ToLocalTime().ToString("MMM dd");
                        RemainingTime = string.Empty;
                        ChangeStatus();
                    }
                    else
                    {
                        // update percent
                        Percent = Convert.ToInt32(cacheService.AvailableAmount.ToDecimal() / Cost * 100);

                        // RemainingCost is only updated when Cost exceeds the available amount.
                        // Otherwise it keeps its previous value.
                        if (Cost > cacheService.AvailableAmount.ToDecimal())
                        {
                            RemainingCost = Cost - cacheService.AvailableAmount.ToDecimal();
                        }

                        // The period comes from the shortfall divided among savings, and the date
                        // comes from the last credit date and the income recurrence in
                        // AppSettings. DateTime.Parse and Enum.Parse throw if those settings are
                        // missing or not in a form they accept.
                        if (cacheService.SavingAmount > 0)
                        {
                            // get next available by date and its remaining time
                            var period =
                                HelperClasses.GetPeriod(RealCost - cacheService.AvailableAmount.ToDecimal(),
                                    cacheService.SavingAmount.ToDecimal());

                            AvailableByDate =
                                HelperClasses.GetAvailableDate(
                                    DateTime.Parse(AppSettings.LastCreditDate),
                                    (IncomeRecurrance) Enum.Parse(typeof(IncomeRecurrance), AppSettings.IncomeRecurrance),
                                    period);
                            var now = DateTime.Now;
                            var isLess = false;
                            var timeString = string.Empty;
                            // When now is past the available-by day, the difference is taken the
                            // other way round and shown with a minus sign.
                            if (now.CompareTo(AvailableByDate.Date.ToLocalTime()) > 0)
                            {
                                timeString =
                                    HelperClasses.GetDecimalDifference(AvailableByDate.Date.ToLocalTime(), now);
                                isLess = true;
                            }
                            else
                            {
                                timeString =
                                    HelperClasses.GetDecimalDifference(now, AvailableByDate.Date.ToLocalTime());
                            }
                            // For example, a timeString of "3 days" becomes "(3 days)" when the
                            // date is still ahead and "(-3 days)" when it has passed.
                            RemainingTime = isLess ? "(-" + timeString + ")" : "(" + timeString + ")";
                            AvailableByDateText = AvailableByDate.ToLocalTime().ToString("MMM dd");
                        }
                        else
                        {
                            // With no savings there is no date the goal can be reached.
                            // DateTime.MaxValue keeps the ChangeStatus date comparison well
                            // defined.
                            RemainingTime = string.Empty;
                            AvailableByDate = DateTime.MaxValue;
                            AvailableByDateText = "No Potential";
                        }
                    }
                }
                else
                {
                    // AvailableByDate is not changed in this branch, so it keeps whatever value it
                    // had before.
                    RemainingTime = string.Empty;
                    AvailableByDateText = "Link account";
                }
            }
            else
            {
                RemainingTime = "Done";
                AvailableByDate = DateTime.Now;
                // The recorded completion date is shown when there is one. Otherwise today's date
                // is shown.
                AvailableByDateText = !CompleteDate.HasValue
                    ? AvailableByDate.ToLocalTime().ToString("MMM dd")
                    : CompleteDate.Value.ToLocalTime().ToString("MMM dd");
            }
            ChangeStatus();
        }

        /// <summary>
        /// Only the flags and the completion time change here. The colours and texts follow once
        /// Calculate or ChangeStatus runs.
        /// </summary>
        public void Complete()
        {
            CompleteDate = DateTime.Now;
            IsCompleted = true;
            IsHighestPriority = false;
        }

        #endregion

        #region ViewEvents
        /// <summary>
        /// Each read of the property creates a new command that opens this row's editor through the
        /// parent dashboard.
        /// </summary>
        public IMvxAsyncCommand DetailCommand => new MvxAsyncCommand(GoToDetail);

        async Task GoToDetail()
        {
            if (ParentViewModel is DreamDashboardViewModel parent)
            {
                await parent.EditDreamItem(this);
            }
        }

        /// <summary>
        /// Forwards to the dashboard's link-account flow. It does nothing when the parent is not a
        /// DreamDashboardViewModel.
        /// </summary>
        public IMvxAsyncCommand GoToLinkAccountCommand => new MvxAsyncCommand(GoToLinkAccount);

        async Task GoToLinkAccount()
        {
            if (ParentViewModel is DreamDashboardViewModel parent)
            {
                await parent.GoToLinkAccount();
            }
        }
        #endregion
    }
}
