// Stand-in for the PanCardView package (not served here): a swipeable view that shows one item at a time.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using PanCardView.Enums;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Nothing is dragged or animated in this stub, unlike PanCardView, whose cards follow the
    /// user's pan gesture. Here a card changes only when Swipe is called or SelectedIndex is set,
    /// and Content is swapped at once.
    /// </summary>
    public delegate void CardsViewUserInteractedHandler(CardsView view, UserInteractedEventArgs args);

    /// <summary>
    /// Shows as Content the view made from ItemTemplate for the item at SelectedIndex, with that
    /// item as its BindingContext. The views it holds (e.g. an IndicatorsControl) are ChildViews.
    /// </summary>
    [ContentProperty(nameof(ChildViews))]
    public class CardsView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView),
            propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView),
            propertyChanged: (b, o, n) => ((CardsView)b).Reset());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay,
            coerceValue: (b, v) => ((CardsView)b).CoerceIndex((int)v),
            propertyChanged: (b, o, n) => ((CardsView)b).Render());

        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(
            nameof(IsCyclical), typeof(bool), typeof(CardsView), true,
            propertyChanged: (b, o, n) => ((CardsView)b).SelectedIndex = ((CardsView)b).SelectedIndex);

        public static readonly BindableProperty IsPanInteractionEnabledProperty = BindableProperty.Create(
            nameof(IsPanInteractionEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty VerticalSwipeThresholdDistanceProperty = BindableProperty.Create(
            nameof(VerticalSwipeThresholdDistance), typeof(double), typeof(CardsView), 0.0);

        // Views made for the items of the current source, kept so a swipe back shows the same view.
        readonly Dictionary<object, View> views = new Dictionary<object, View>();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>A DataTemplate, or a DataTemplateSelector that gets this view as the container.</summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>True: swiping past either end wraps around; false: the index stays in 0..count-1.</summary>
        public bool IsCyclical
        {
            get => (bool)GetValue(IsCyclicalProperty);
            set => SetValue(IsCyclicalProperty, value);
        }

        /// <summary>When false, Swipe does nothing.</summary>
        public bool IsPanInteractionEnabled
        {
            get => (bool)GetValue(IsPanInteractionEnabledProperty);
            set => SetValue(IsPanInteractionEnabledProperty, value);
        }

        public double VerticalSwipeThresholdDistance
        {
            get => (double)GetValue(VerticalSwipeThresholdDistanceProperty);
            set => SetValue(VerticalSwipeThresholdDistanceProperty, value);
        }

        /// <summary>
        /// These views are only held in this stub, because Render shows just the item's view as
        /// Content. PanCardView instead displays its child views, such as its indicators, over the
        /// cards.
        /// </summary>
        public IList<View> ChildViews { get; } = new List<View>();

        /// <summary>Raised when the user swipes: Started before the index moves, Ended after.</summary>
        public event CardsViewUserInteractedHandler UserInteracted;

        /// <summary>
        /// The user's swipe: delta +1 shows the next item, -1 the previous one.
        /// </summary>
        public void Swipe(int delta)
        {
            if (!IsPanInteractionEnabled)
                return;

            UserInteracted?.Invoke(this, new UserInteractedEventArgs(UserInteractionStatus.Started));
            SelectedIndex += delta;
            UserInteracted?.Invoke(this, new UserInteractedEventArgs(UserInteractionStatus.Ended));
        }

        int Count
        {
            get
            {
                var count = 0;
                if (ItemsSource != null)
                {
                    foreach (var _ in ItemsSource)
                        count++;
                }
                return count;
            }
        }

        object ItemAt(int index)
        {
            var i = 0;
            foreach (var item in ItemsSource)
            {
                if (i++ == index)
                    return item;
            }
            return null;
        }

        int CoerceIndex(int index)
        {
            var count = Count;
            if (count == 0)
                return index;
            if (IsCyclical)
                return ((index % count) + count) % count;
            return index < 0 ? 0 : index >= count ? count - 1 : index;
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            Reset();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
                views.Clear();
            SelectedIndex = SelectedIndex;
            Render();
        }

        void Reset()
        {
            views.Clear();
            SelectedIndex = SelectedIndex;
            Render();
        }

        void Render()
        {
            var index = SelectedIndex;
            if (ItemsSource == null || ItemTemplate == null || index < 0 || index >= Count)
            {
                Content = null;
                return;
            }

            var item = ItemAt(index);
            if (item == null || !views.TryGetValue(item, out var view))
            {
                view = CreateView(item);
                if (item != null && view != null)
                    views[item] = view;
            }
            Content = view;
        }

        View CreateView(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template?.CreateContent();

            View view = content as View;
            if (content is ViewCell cell)
            {
                cell.BindingContext = item;
                view = cell.View;
            }
            if (view != null)
                view.BindingContext = item;
            return view;
        }
    }
}
