// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package (not served here): asks a ListView's source for more when its last row appears.
using System.Collections;

namespace Xamarin.Forms.Extended
{
    /// <summary>
    /// When the last item of the ListView's ItemsSource appears and that source is an
    /// InfiniteScrollCollection that can load more, calls its LoadMoreAsync. Binds against the
    /// ListView's BindingContext.
    /// </summary>
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty IsLoadingMoreProperty = BindableProperty.Create(
            nameof(IsLoadingMore), typeof(bool), typeof(InfiniteScrollBehavior), false);

        ListView listView;

        /// <summary>While true, no more is asked for.</summary>
        public bool IsLoadingMore
        {
            get => (bool)GetValue(IsLoadingMoreProperty);
            set => SetValue(IsLoadingMoreProperty, value);
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            listView = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnListViewBindingContextChanged;
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.BindingContextChanged -= OnListViewBindingContextChanged;
            bindable.ItemAppearing -= OnItemAppearing;
            listView = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnListViewBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = listView.BindingContext;
        }

        async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsLoadingMore || !(listView.ItemsSource is IList items) || items.Count == 0)
                return;

            if (!Equals(items[items.Count - 1], e.Item))
                return;

            if (items is IInfiniteScrollLoader loader && loader.CanLoadMore)
                await loader.LoadMoreAsync();
        }
    }
}
