// Stand-in for Syncfusion SfChart (not served here): a plain View holding its axes and series;
// nothing is drawn.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// Axes and series are plain classes, not BindableObjects, so XAML can set their properties
    /// only to literal values, never through bindings.
    /// </summary>
    public enum DateTimeIntervalType
    {
        Auto,
        Days,
        Months,
        Years
    }

    public class ChartAxis
    {
    }

    public class DateTimeAxis : ChartAxis
    {
        public DateTimeIntervalType IntervalType { get; set; }
        public double Interval { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public class ChartSeries
    {
        public IEnumerable ItemsSource { get; set; }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public Color Color { get; set; } = Color.Default;
    }

    public class LineSeries : ChartSeries
    {
    }

    public class ChartDataPoint
    {
        public ChartDataPoint(IComparable xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public IComparable XValue { get; set; }
        public double YValue { get; set; }
    }

    public class SfChart : View
    {
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
    }
}
