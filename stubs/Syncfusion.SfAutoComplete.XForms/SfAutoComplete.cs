// Stand-in for Syncfusion SfAutoComplete (not served here): a plain View holding what is bound to
// it; nothing is drawn or suggested. Setting SelectedItem raises SelectionChanged.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    /// <summary>
    /// Everything here is held and nothing acts on it: DataSource, Text, SuggestionMode and the
    /// colours are bindable properties that no code reads, so no suggestion list appears and
    /// SelectedItem changes only when code or a binding sets it. SelectionChanged is raised from
    /// SelectedItem's property-changed callback, so setting an equal value again raises nothing,
    /// and the event's Value is the new item, null included.
    /// </summary>
    public enum SuggestionMode
    {
        StartsWith,
        Contains
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfAutoComplete : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource),
            typeof(IEnumerable), typeof(SfAutoComplete), null);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text),
            typeof(string), typeof(SfAutoComplete), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor),
            typeof(Color), typeof(SfAutoComplete), Color.Default);
        public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(nameof(Watermark),
            typeof(string), typeof(SfAutoComplete), string.Empty);
        public static readonly BindableProperty WatermarkColorProperty = BindableProperty.Create(nameof(WatermarkColor),
            typeof(Color), typeof(SfAutoComplete), Color.Default);
        public static readonly BindableProperty SuggestionModeProperty = BindableProperty.Create(nameof(SuggestionMode),
            typeof(SuggestionMode), typeof(SfAutoComplete), SuggestionMode.StartsWith);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem),
            typeof(object), typeof(SfAutoComplete), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfAutoComplete)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(n)));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public Color WatermarkColor
        {
            get { return (Color)GetValue(WatermarkColorProperty); }
            set { SetValue(WatermarkColorProperty, value); }
        }

        public SuggestionMode SuggestionMode
        {
            get { return (SuggestionMode)GetValue(SuggestionModeProperty); }
            set { SetValue(SuggestionModeProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
    }
}
