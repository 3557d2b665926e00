/*
 * Bindable row for one budget. The numeric setters for threshold, current amount and percent also
 * rebuild their display strings, and Percent also picks the progress colour. DetailCommand passes
 * the row to its parent's GotoDetail when that parent is a BudgetViewModel.
 */
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using Xamarin.Forms;

namespace BrareRix.ViewModels.Data.Items
{
    public class BudgetItemViewModel : MvxViewModel
    {

        private string mName;
        private decimal mThresholdValue;
        private string mThresholdValueText = "0";
        private string mDurationText;
        private decimal mCurrentValue;
        private string mCurrentValueText = "0";
        private double mPercent;
        private string mPercentText = "0.00%";
        /// <summary>
        /// Starts with the below-50 colour, so a row not yet given a Percent matches the lowest
        /// band.
        /// </summary>
        private Color mProgressColor = Color.FromHex("#18d17b");
        public MvxViewModel ParentViewModel { get; set; }
        public BudgetVm BudgetVm { get; set; }

        public string Id { get; set; }
        public System.DateTime StartDate { get; set; }
        public string Name
        {
            get { return mName; }
            set { SetProperty(ref mName, value); }
        }

        public decimal ThresholdValue
        {
            get { return mThresholdValue; }
            // The text is rebuilt on every set, even for an unchanged value, using the current
            // Currency. Set Currency first, or the text keeps the default $ prefix.
            set
            {
                SetProperty(ref mThresholdValue, value);
                ThresholdValueText = Currency + value.ToShortString();
            }
        }

        public string ThresholdValueText
        {
            get { return mThresholdValueText; }
            set { SetProperty(ref mThresholdValueText, value); }
        }

        /// <summary>
        /// Read only when ThresholdValue or CurrentValue is set. Changing it later does not refresh
        /// text already built.
        /// </summary>
        public string Currency { get; set; } = "$";

        public string DurationText
        {
            get { return mDurationText; }
            set { SetProperty(ref mDurationText, value); }
        }

        public decimal CurrentValue
        {
            get { return mCurrentValue; }
            set
            {
                SetProperty(ref mCurrentValue, value);
                CurrentValueText = Currency + value.ToShortString();
            }
        }

        public string CurrentValueText
        {
            get { return mCurrentValueText; }
            set { SetProperty(ref mCurrentValueText, value); }
        }

        public double Percent
        {
            get { return mPercent; }
            // Bands: below 50 gives #18d17b, 50 up to but not including 75 gives #fcfc5d, and 75
            // or above gives #ff4040. For example, 62.5 yields PercentText 62.50% and the middle
            // colour, while exactly 75 falls in the top band.
            set
            {
                SetProperty(ref mPercent, value);
                PercentText = value.ToString("N2") + "%";
                if (value < 50)
                {
                    ProgressColor = Color.FromHex("#18d17b");
                }
                else if(value < 75)
                {
                    ProgressColor = Color.FromHex("#fcfc5d");
                } else
                {
                    ProgressColor = Color.FromHex("#ff4040");
                }
            }
        }

        public string PercentText
        {
            get { return mPercentText; }
            set { SetProperty(ref mPercentText, value); }
        }

        public Color ProgressColor
        {
            get { return mProgressColor; }
            set { SetProperty(ref mProgressColor, value); }
        }

        public IMvxAsyncCommand DetailCommand
        {
            get { return new MvxAsyncCommand(ShowDetails); }
        }

        /// <summary>
        /// Does nothing unless ParentViewModel is a BudgetViewModel.
        /// </summary>
        private async Task ShowDetails()
        {
            if (ParentViewModel is BudgetViewModel viewModel)
            {
                await viewModel.GotoDetail(this);
            }
        }
    }
}
