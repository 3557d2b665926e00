/*
 * Code-behind for the cash-flow-by-category chart page. Once the view model is set, the page
 * registers itself as the view model's View. That gives the view model a way to redraw the chart,
 * open the category popup and focus the frequency picker. When that picker loses focus, the page
 * calls UpdateFrequency back on the view model. RefreshChart rebuilds the Syncfusion chart from
 * scratch on every call.
 */
using Rg.Plugins.Popup.Services;
using BrareRix.Helper;
using BrareRix.Models;
using BrareRix.Pages.Base;
using BrareRix.ViewModels;
using MvvmCross.Forms.Views.Attributes;
using System;
using System.Collections.Generic;
using Syncfusion.SfChart.XForms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrareRix.ViewModels.Data;

namespace BrareRix.Pages
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail)]
    public partial class CashflowByCategoryPage : BasePage<CashflowByCategoryViewModel>, ICashflowByCategoryView
    {
        public CashflowByCategoryPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.View = this;

            PickerFrequency.Unfocused += PickerFrequency_Unfocused;
        }

        private void PickerFrequency_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.UpdateFrequency();
        }

        public void RefreshChart(List<List<DataPoint>> transactionItems, IncomeRecurrance recurrance)
        {
            // intervals
            int interval = 7;
            // Days between date-axis labels are Weekly 1, Fortnightly 2, Monthly 7 and Quarterly
            // 14; any other recurrence keeps the default of 7. For example, Quarterly puts a label
            // on every 14th day.
            switch(recurrance)
            {
                case IncomeRecurrance.Weekly:
                    interval = 1;
                    break;

                case IncomeRecurrance.Fortnightly:
                    interval = 2;
                    break;

                case IncomeRecurrance.Monthly:
                    interval = 7;
                    break;

                case IncomeRecurrance.Quarterly:
                    interval = 14;
                    break;
            }

            //set axis
            sfChart.PrimaryAxis = new DateTimeAxis()
            {
                IntervalType = DateTimeIntervalType.Days,
                Interval = interval
            };

            sfChart.SecondaryAxis = new NumericalAxis();
            // Existing series are cleared first, so repeated calls replace the lines instead of
            // stacking them.
            sfChart.Series.Clear();
            foreach (var transaction in transactionItems)
            {
                LineSeries series = new LineSeries
                {
                    ItemsSource = transaction,
                    XBindingPath = nameof(DataPoint.XValue),
                    YBindingPath = nameof(DataPoint.YValue),
                };
                // Each inner list becomes one line coloured by its first point; an empty list gets
                // a transparent line.
                series.Color = transaction.Count > 0 ? transaction[0].Color : Color.Transparent;
                sfChart.Series.Add(series);
            }
        }

        public async void ShowCategoryDialog()
        {
            // The popup binds to this page's view model, so toggles inside it act on the same
            // state the chart is drawn from.
            await PopupNavigation.Instance.PushAsync(new CategoryTogglePopupPage
            {
                BindingContext = ViewModel
            });
        }

        public void ShowFrequencyPicker()
        {
            PickerFrequency.Focus();
        }
    }
}
