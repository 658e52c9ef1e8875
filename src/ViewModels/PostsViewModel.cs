/*
 * Feeds the view a paged list of blog posts, a highlights carousel and a pull-to-refresh check for
 * newer posts. Load runs once: it awaits the first page, starts the highlights fetch and then runs
 * a refresh. Each page is read from the local store through PostService. When fewer than 15 posts
 * come back, the same page is first synced from the API through ApiSyncService and then read
 * again. Later pages come through the Posts collection's OnLoadMore hook, and both paths share the
 * Page counter.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Extended;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Services;
using LandeVel.Views;
using MonkeyTools.Helpers;
using LandeVel.Models;
using Message = MonkeyTools.Helpers.Message;
using Preferences = LandeVel.Models.Preferences;
using LandeVel.Resources;
using Application = Xamarin.Forms.Application;

#endregion

namespace LandeVel.ViewModels
{
    [Preserve(AllMembers = true)]
    public class PostsViewModel : BaseViewModel
    {
        /// <summary>
        /// Infinite-scroll list bound to the view; its OnLoadMore hook, set in the constructor,
        /// supplies the posts returned by LoadMorePosts.
        /// </summary>
        public InfiniteScrollCollection<Post> Posts { get; set; }
        private ObservableCollection<Post> _filteredPosts;
        public ObservableCollection<Post> FilteredPosts
        {
            get => _filteredPosts;
            set => SetProperty(ref _filteredPosts, value);
        }

        private Post _postSelected;
        /// <summary>
        /// Selecting a post opens it through SelectCommand and then sets the property back to null,
        /// so the selection is cleared; the nested null assignment passes through this setter
        /// without running the command.
        /// </summary>
        public Post PostSelected
        {
            get => _postSelected;
            set
            {
                SetProperty(ref _postSelected, value);
                if (PostSelected != null)
                {
                    SelectCommand.Execute(_postSelected);
                    PostSelected = null;
                }
            }
        }

        private Post _newPostSelected;
        /// <summary>
        /// Same select-then-clear behavior as PostSelected, for a second list of posts bound to
        /// this property.
        /// </summary>
        public Post NewPostSelected
        {
            get => _newPostSelected;
            set
            {
                SetProperty(ref _newPostSelected, value);
                if (NewPostSelected != null)
                {
                    SelectCommand.Execute(_newPostSelected);
                    NewPostSelected = null;
                }
            }
        }

        private ObservableCollection<Highlight> _highlights;
        public ObservableCollection<Highlight> Highlights
        {
            get => _highlights;
            set => SetProperty(ref _highlights, value);
        }

        public Command<Post> SelectCommand { get; set; }
        public Command RefreshCommand { get; set; }

        /// <summary>
        /// False while a refresh is cooling down; ExecuteRefreshCommand turns it off after each run
        /// and back on 3000 ms later.
        /// </summary>
        private bool _canRefresh = false;
        public bool CanRefresh
        {
            get => _canRefresh;
            set => SetProperty(ref _canRefresh, value);
        }

        private bool _hasHighlights = false;
        public bool HasHighlights
        {
            get => _hasHighlights;
            set => SetProperty(ref _hasHighlights, value);
        }

        private bool _isRefreshing = false;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// True from construction until LoadHighlights finishes, whether or not the highlights
        /// fetch succeeded.
        /// </summary>
        private bool _carouselIsRefreshing = false;
        public bool CarouselIsRefreshing
        {
            get => _carouselIsRefreshing;
            set => SetProperty(ref _carouselIsRefreshing, value);
        }

        private bool _showEmptyMessage;
        public bool ShowEmptyMessage
        {
            get => _showEmptyMessage;
            set => SetProperty(ref _showEmptyMessage, value);
        }

        public PostsViewModel()
        {
            CarouselIsRefreshing = true;
            HasHighlights = false;
            // IsBusy stays true for the whole LoadMorePosts call, including its 300 ms delay and
            // any API sync.
            Posts = new InfiniteScrollCollection<Post>()
            {
                OnLoadMore = async () =>
                {
                    IsBusy = true;
                    var posts = await LoadMorePosts();
                    IsBusy = false;
                    return posts;
                }
            };
            SelectCommand = new Command<Post>(ExecuteSelectCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
        }

        /// <summary>
        /// Index of the next page to read, starting at 0; LoadPosts and LoadMorePosts both read it
        /// and increment it after each page, so the two share one position in the feed.
        /// </summary>
        public int Page = 0;
        /// <summary>
        /// Set by Load so the initial load and refresh run only once per instance.
        /// </summary>
        bool FirstLoad { get; set; }

        public void Load()
        {
            if (FirstLoad)
                return;

            // The work is queued to the main thread and FirstLoad is set right after queuing,
            // before any of it finishes, so a second Load call during the first load returns at
            // once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // LoadPosts is awaited so the first page is in Posts before the refresh inserts
                // newer posts above it; LoadHighlights is async void and is not awaited.
                await LoadPosts();
                LoadHighlights();
                // The true argument is ignored, since RefreshCommand wraps a parameterless action.
                RefreshCommand.Execute(true);
            });
            FirstLoad = true;
        }

        /// <summary>
        /// Opens the reader page for a post by its Hash; when offline, only posts that Preferences
        /// reports as downloaded can open, and any other post gets an alert with no navigation.
        /// </summary>
        void ExecuteSelectCommand(Post post)
        {
            if (!App.IsConnected && !Preferences.IsDownloaded(post.Hash))
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                    AppResources.AppName,
                    AppResources.NoConection,
                    AppResources.Close);
                return;
            }

            Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new PostReaderPage(post.Hash, null, null));
        }

        /// <summary>
        /// Asks the API for posts newer than the last sync and puts them at the top of Posts. With
        /// no LastSync yet, nothing is fetched and only the sync time is stored, so the first
        /// refresh just sets the baseline. When offline it shows an alert. In every case it ends by
        /// clearing IsRefreshing and disabling CanRefresh for 3 seconds.
        /// </summary>
        async void ExecuteRefreshCommand()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (AppSettings.LastSync.HasValue)
                {
                    var newPosts = await new ApiSyncService(null).GetPostsByDate();
                    if (newPosts != null)
                    {
                        // Sorting oldest first and inserting each post at index 0 leaves the
                        // newest on top: posts dated 1, 2, 3 are inserted in that order and end up
                        // listed as 3, 2, 1.
                        newPosts = newPosts.OrderBy(p => p.Date).ToList();
                        // Posts whose Hash is already listed are skipped, so repeating a refresh
                        // does not add duplicates.
                        foreach (var post in newPosts.Where(post => Posts.All(p => p.Hash != post.Hash)))
                        {
                            // Podcast posts are not listed here; they are sent through
                            // MessagingCenter under "new_podcast" to any subscriber, and the
                            // LastSync date check does not apply to them.
                            if (post.BlogId == EBlogs.QUALICAST)
                            {
                                MessagingCenter.Send(this, "new_podcast", post);
                            }
                            else
                            {
                                // LastSync still holds the previous sync time here, since it is
                                // overwritten only after the loop; posts dated at or before it are
                                // skipped.
                                if (AppSettings.LastSync >= post.Date) continue;
                                post.IsNew = true;
                                Posts.Insert(0, post);
                            }
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Message.ShortAlert(AppResources.NoMorePosts);
                        });
                    }
                }
                // Stamped on every online refresh, including the first one with no previous sync
                // and one where the API returned null.
                AppSettings.LastSync = DateTimeOffset.Now;
            }
            else
            {
                IsRefreshing = false;
                Message.ShortAlert(AppResources.NoConection);
            }
            IsRefreshing = false;
            // With CanRefresh off for 3000 ms, a new pull cannot start right after the last one
            // ends.
            CanRefresh = false;
            await Task.Delay(3000);
            CanRefresh = true;
        }

        /// <summary>
        /// Replaces Highlights with a new empty collection, then, when online, fills it from the
        /// API. HasHighlights becomes true only when at least one item arrives and is not set back
        /// to false here.
        /// </summary>
        async void LoadHighlights()
        {
            Highlights = new ObservableCollection<Highlight>();
            using (var conn = App.GetConnection())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var list = await new ApiSyncService(conn).GetHighlight();
                    if (list != null)
                    {
                        list.ForEach(r => Highlights.Add(r));
                        if (Highlights.Any())
                        {
                            HasHighlights = true;
                        }
                    }
                }
            }
            CarouselIsRefreshing = false;
        }

        /// <summary>
        /// Loads the current page into Posts. When all four blog preferences are on, pages come
        /// from the whole feed; otherwise they are limited to the blogs from
        /// Util.GetBlogsPreferences. If the store holds fewer than 15 posts for the page, the page
        /// is synced from the API while online and read again; offline, the short page is used as
        /// it is and an alert is shown.
        /// </summary>
        public async Task LoadPosts()
        {
            ShowEmptyMessage = false;
            List<Post> posts = new List<Post>();
            if (Preferences.QualityTools &&
                Preferences.MetrologyBlog &&
                Preferences.QualityBlog && 
                Preferences.QualityForHealth)
            {
                posts = GetPosts();
                if (posts.Count() < 15)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await new ApiSyncService(null).GetPosts(Page);
                        posts = GetPosts();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Message.ShortAlert(AppResources.NoConection);
                        });
                    }
                }
            }
            else
            {
                var blogs = Helpers.Util.GetBlogsPreferences();
                posts = GetPostsByBlogs(blogs);
                if (posts.Count() < 15)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await new ApiSyncService(null).GetPostsByBlog(blogs, Page);
                        posts = GetPostsByBlogs(blogs);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Message.ShortAlert(AppResources.NoConection);
                        });
                    }
                }
            }

            // Adding the posts, advancing Page and setting the empty message are queued to the
            // main thread, so Page advances only when that callback runs; ShowEmptyMessage turns
            // on only when Posts is still empty after this page.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var post in posts)
                {
                    Posts.Add(post);
                }

                Page++;
                if (!Posts.Any())
                {
                    ShowEmptyMessage = true;
                }
            });

            // Runs right after the callback is queued, so the queued additions may not be in Posts
            // yet.
            IsRefreshing = false;
        }

        /// <summary>
        /// Opens its own connection, disposed once the page is read, and reads the page at the
        /// current Page value.
        /// </summary>
        List<Post> GetPostsByBlogs (List<EBlogs> blogs)
        {
            using (var conn = App.GetConnection())
            {
                var service = new PostService(conn);
                return service.GetPostsByBlog(blogs, Page);
            }
        }

        /// <summary>
        /// Same as GetPostsByBlogs, but for posts from all blogs.
        /// </summary>
        List<Post> GetPosts()
        {
            using (var conn = App.GetConnection())
            {
                var service = new PostService(conn);
                return service.GetPosts(Page);
            }
        }

        /// <summary>
        /// Works like LoadPosts but uses one connection for all its reads and syncs, and returns
        /// the page instead of adding it, since the infinite-scroll collection adds the result
        /// itself.
        /// </summary>
        public async Task<List<Post>> LoadMorePosts()
        {
            using (var conn = App.GetConnection())
            {
                await Task.Delay(300);
                List<Post> posts = new List<Post>();
                if (Preferences.QualityTools &&
                    Preferences.MetrologyBlog &&
                    Preferences.QualityBlog && 
                    Preferences.QualityForHealth)
                {
                    var service = new PostService(conn);
                    posts = service.GetPosts(Page);
                    if (posts.Count() < 15)
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await new ApiSyncService(conn).GetPosts(Page);
                            posts = service.GetPosts(Page);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Message.ShortAlert(AppResources.NoConection);
                            });
                        }
                    }
                }
                else
                {
                    var blogs = Helpers.Util.GetBlogsPreferences();
                    var service = new PostService(conn);
                    posts = service.GetPostsByBlog(blogs, Page);
                    if (posts.Count() < 15)
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await new ApiSyncService(conn).GetPostsByBlog(blogs, Page);
                            posts = service.GetPostsByBlog(blogs, Page);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                Message.ShortAlert(AppResources.NoConection);
                            });
                        }
                    }
                }

                // Posts a refresh put on top are in the store too and push the pages down, so a
                // page can repeat posts already listed; those are left out.
                posts = posts.Where(p => Posts.All(listed => listed.Hash != p.Hash)).ToList();

                // Page advances on every call, even when the page is empty or all of its posts
                // were already listed.
                Page++;
                return posts;
            }
        }
    }
}
