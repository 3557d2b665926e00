/*
 * Bindable row for one spending category. Its Value and Percent setters rebuild their currency and
 * percent strings, and the row also keeps its transactions and a display colour. ShowDetailCommand
 * routes a tap back to whichever of two parent view model types owns the row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrareRix.ViewModels.Data.Items
{
    public class ExpenseItemViewModel : MvxViewModel
    {
        private double mValue;
        private string mValueText = "0";
        private double mPercent;
        private string mPercentText = "0.00%";
        private Color mModelColor;
        public string Category { get; set; }
        public MvxViewModel ParentViewModel { get; set; }
        public double Value
        {
            get { return mValue; }
            // ValueText uses Currency as it stands when Value is set, so Currency must be assigned
            // first to change the $ prefix.
            set
            {
                SetProperty(ref mValue, value);
                ValueText = Currency + value.ToShortString();
            }
        }

        public string ValueText
        {
            get { return mValueText; }
            set { SetProperty(ref mValueText, value); }
        }

        public double Percent
        {
            get { return mPercent; }
            // N2 keeps two decimals, so 7.5 becomes 7.50%, with culture-dependent separators. No
            // colour is chosen here.
            set
            {
                SetProperty(ref mPercent, value);
                PercentText = value.ToString("N2") + "%";
            }
        }

        public string PercentText
        {
            get { return mPercentText; }
            set { SetProperty(ref mPercentText, value); }
        }

        public string Currency { get; set; } = "$";
        public Color ModelColor
        {
            get { return mModelColor; }
            set { SetProperty(ref mModelColor, value); }
        }

        /// <summary>
        /// Starts empty rather than null, so callers can add to it straight away.
        /// </summary>
        public List<TransactionItemViewModel> TransactionItems { get; set; } = new List<TransactionItemViewModel>();
        public bool mIsPositive;

        public bool IsPositive
        {
            get => mIsPositive;
            set => SetProperty(ref mIsPositive, value);
        }

        public IMvxAsyncCommand ShowDetailCommand
        {
            get { return new MvxAsyncCommand(ShowDetails); }
        }

        /// <summary>
        /// Each parent type is checked in turn. A parent of neither type leaves the tap without
        /// effect.
        /// </summary>
        private async Task ShowDetails()
        {
            if (ParentViewModel is ExpenseVisualisationViewModel viewModel)
            {
                await viewModel.ShowDetails(this);
            }
            if (ParentViewModel is CashflowByCategoryViewModel cashflowViewModel)
            {
                await cashflowViewModel.ShowDetails(this);
            }
        }
    }
    /// <summary>
    /// Plain value-and-date pair.
    /// </summary>
    public class ChartItem
    {
        public double Value { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
