/*
 * View model for one row of a financial list; the same class also serves as a header row through
 * the IsItem and IsHeader flags. Setting Value or HeaderValue rebuilds the matching text property
 * by prefixing Currency, so bindings read ready-made strings. Setting IsPositive picks the header
 * color. ShowDetailCommand hands this item to the parent FinancialViewModel, and does so only for
 * item rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Models.Financial.Mockup;
using BrareRix.ViewModels.Data.Items;

namespace BrareRix.ViewModels
{
    /// <summary>
    /// Financial transaction item, for example: Loan, Penalty, etc.
    /// </summary>
    public class FinancialItemViewModel : MvxViewModel
    {
        private string mTitle;
        private string mImage;
        private double mValue;
        /// <summary>
        /// Starts as "0" with no currency prefix, and keeps that text until Value is first set.
        /// </summary>
        private string mValueText = "0";

        public FinancialType FinancialType { get; set; }

        public MvxViewModel ParentViewModel { get; set; }

        /// <summary>
        /// The default currency, for now the default currency is USD
        /// </summary>
        public string Currency { get; set; } = "$";

        /// <summary>
        /// Sub items per Financial item
        /// </summary>
        public List<TransactionItemViewModel> TransactionItems { get; set; } = new List<TransactionItemViewModel>();

        public FinancialItemViewModel()
        {
            // Rows start as items, so ShowDetails works by default; a header row must clear IsItem
            // itself, since setting IsHeader alone leaves IsItem true.
            IsItem = true;
        }

        public string Title
        {
            get => mTitle;
            set => SetProperty(ref mTitle, value);
        }

        public string Image
        {
            get => mImage;
            set => SetProperty(ref mImage, value);
        }

        public double Value
        {
            get => mValue;
            set
            {
                SetProperty(ref mValue, value);
                // Currency is read at the moment Value is set: with "$", the text becomes "$"
                // followed by ToShortString of the value. Changing Currency afterwards leaves
                // ValueText unchanged until Value is set again.
                ValueText = Currency + value.ToShortString();
            }
        }

        public string ValueText
        {
            get => mValueText;
            set => SetProperty(ref mValueText, value);
        }



        #region Item Header

        public bool IsItem { get; set; }

        public bool IsHeader { get; set; }

        public bool mIsPositive;

        public string Header { get; set; }

        public string HeaderIcon { get; set; }

        /// <summary>
        /// Starts at the color that IsPositive = true selects, while mIsPositive starts false; the
        /// color only follows the flag once IsPositive has been assigned.
        /// </summary>
        private string mHeaderColor = "#00B8A9";

        public bool IsPositive
        {
            get => mIsPositive;
            set
            {
                SetProperty(ref mIsPositive, value);
                // True gives the first color and false gives the second, so HeaderColor is always
                // rewritten when IsPositive is set.
                HeaderColor = (value) ? "#00B8A9" : "#F6416C";
            }
        }

        public string HeaderColor
        {
            get => mHeaderColor;
            set => SetProperty(ref mHeaderColor, value);
        }

        private double mHeaderValue;

        public double HeaderValue
        {
            get => mHeaderValue;
            set
            {
                SetProperty(ref mHeaderValue, value);
                // Works like Value: the Currency at the time of the set is prefixed to
                // ToShortString of the number.
                HeaderValueText = Currency + value.ToShortString();
            }
        }

        private string mHeaderValueText = "0";

        public string HeaderValueText
        {
            get => mHeaderValueText;
            set => SetProperty(ref mHeaderValueText, value);
        }

        #endregion


        #region Chart

        private string mChartColor = "#ffffff";

        public string ChartColor
        {
            get => mChartColor;
            set => SetProperty(ref mChartColor, value);
        }

        #endregion
        public DateTime CreatedDate { get; set; }

        #region Commands

        public IMvxAsyncCommand ShowDetailCommand => new MvxAsyncCommand(ShowDetails);

        #endregion


        private async Task ShowDetails()
        {
            // Nothing happens if the parent is missing, is another view model type, or this row is
            // not an item.
            var vm = ParentViewModel as FinancialViewModel;
            if (vm != null && IsItem)
                await vm.ShowDetails(this);
        }
    }


}
