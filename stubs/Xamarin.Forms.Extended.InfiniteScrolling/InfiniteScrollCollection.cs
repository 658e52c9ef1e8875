// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package (not served here): a list that loads its next page on demand.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    /// <summary>
    /// An ObservableCollection that adds the items OnLoadMore returns when LoadMoreAsync is called.
    /// </summary>
    public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader
    {
        public InfiniteScrollCollection()
        {
        }

        public InfiniteScrollCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>Gets the next items.</summary>
        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        /// <summary>Whether there is more to load; when unset there always is.</summary>
        public Func<bool> OnCanLoadMore { get; set; }

        /// <summary>True while a load runs.</summary>
        public bool IsLoadingMore { get; private set; }

        public bool CanLoadMore => OnCanLoadMore?.Invoke() ?? true;

        /// <summary>
        /// Adds the next items from OnLoadMore; does nothing while a load is already running.
        /// </summary>
        public async Task LoadMoreAsync()
        {
            if (IsLoadingMore || OnLoadMore == null)
                return;

            IsLoadingMore = true;
            try
            {
                var items = await OnLoadMore();
                if (items != null)
                {
                    foreach (var item in items)
                        Add(item);
                }
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
    }

    /// <summary>What InfiniteScrollBehavior calls on a source whatever its item type.</summary>
    interface IInfiniteScrollLoader
    {
        bool CanLoadMore { get; }
        Task LoadMoreAsync();
    }
}
