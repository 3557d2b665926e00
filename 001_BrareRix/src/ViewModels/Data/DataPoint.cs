/*
 * A Syncfusion chart point that also carries its own Color, set per series by the cashflow chart.
 */
using System;
using Syncfusion.SfChart.XForms;

namespace BrareRix.ViewModels.Data
{
	using Xamarin.Forms;

	public class DataPoint : ChartDataPoint
    {
        public DataPoint(IComparable xValue, double yValue) : base(xValue, yValue)
        {

        }

        public Color Color { get; set; }
    }
}
