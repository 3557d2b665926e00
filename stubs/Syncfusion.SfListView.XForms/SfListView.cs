// Stand-in for Syncfusion SfListView (not served here): a plain ContentView holding what is bound
// to it. It lays out one template view per item in a StackLayout (no virtualization, scrolling,
// drag or selection drawing), so item bindings and handlers work as they would in the list.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// The rows are built eagerly. Setting ItemsSource or ItemTemplate, or any change raised by an
    /// observable source, clears the StackLayout and creates one view per item, each wrapped in a
    /// ContentView that takes the item as BindingContext, ItemSpacing as padding and ItemSize as
    /// height. SelectedItem, the selection settings, DragStartMode and IsScrollBarVisible are
    /// stored but never acted on.
    /// </summary>
    public enum DragStartMode
    {
        None,
        OnHold
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(SfListView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).BuildItems());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem),
            typeof(object), typeof(SfListView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize),
            typeof(double), typeof(SfListView), 40d);
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing),
            typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible),
            typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty DragStartModeProperty = BindableProperty.Create(nameof(DragStartMode),
            typeof(DragStartMode), typeof(SfListView), DragStartMode.None);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode),
            typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor),
            typeof(Color), typeof(SfListView), Color.Default);

        private readonly StackLayout mItemsLayout = new StackLayout { Spacing = 0 };
        private INotifyCollectionChanged mObservedSource;

        public SfListView()
        {
            Content = mItemsLayout;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        public Thickness ItemSpacing
        {
            get { return (Thickness)GetValue(ItemSpacingProperty); }
            set { SetValue(ItemSpacingProperty, value); }
        }

        public bool IsScrollBarVisible
        {
            get { return (bool)GetValue(IsScrollBarVisibleProperty); }
            set { SetValue(IsScrollBarVisibleProperty, value); }
        }

        public DragStartMode DragStartMode
        {
            get { return (DragStartMode)GetValue(DragStartModeProperty); }
            set { SetValue(DragStartModeProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public Color SelectionBackgroundColor
        {
            get { return (Color)GetValue(SelectionBackgroundColorProperty); }
            set { SetValue(SelectionBackgroundColorProperty, value); }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = (SfListView)bindable;
            if (listView.mObservedSource != null)
            {
                listView.mObservedSource.CollectionChanged -= listView.OnCollectionChanged;
            }
            listView.mObservedSource = newValue as INotifyCollectionChanged;
            if (listView.mObservedSource != null)
            {
                listView.mObservedSource.CollectionChanged += listView.OnCollectionChanged;
            }
            listView.BuildItems();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildItems();
        }

        private void BuildItems()
        {
            mItemsLayout.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                var view = content as View;
                // A ViewCell's view is taken out of the cell and placed directly, because the cell
                // itself is never added to this layout; content that is neither a View nor a
                // ViewCell gets no row.
                if (content is ViewCell cell)
                {
                    view = cell.View;
                    cell.View = null;
                }
                if (view == null)
                {
                    continue;
                }
                mItemsLayout.Children.Add(new ContentView { BindingContext = item, Content = view, Padding = ItemSpacing, HeightRequest = ItemSize });
            }
        }
    }
}
