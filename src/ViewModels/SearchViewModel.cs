/*
 * Runs a text search over the user's preferred blogs plus the QUALICAST blog, splits the hits into
 * an article list and a podcast list, and shows each non-empty list as a tab with its own label
 * button. SearchCommand is enabled only for non-blank SearchText and calls ConfigurePage.
 * ConfigurePage resets paging and tabs, gets the first page from the local PostService and, when
 * that page is short and the app is online, tops it up from ApiSyncService. Each list is an
 * InfiniteScrollCollection whose OnLoadMore fetches later pages the same way. SelectedIndex drives
 * SetSelectedButton, which recolours the labels so only the chosen one uses the primary colour.
 */
using LandeVel.Models;
using LandeVel.Services;
using LandeVel.Views;
using LandeVel.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using LandeVel.Helpers;
using LandeVel.Enums;
using Xamarin.Forms.Extended;

namespace LandeVel.ViewModels
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class SearchViewModel : BaseViewModel
    {

        /// <summary>
        /// ConfigurePage keeps this page's ClearButtons and AddButton calls in step with the
        /// Buttons collection, so both show the same tabs.
        /// </summary>
        public SearchPage ThisPage { get; set; }

        /// <summary>
        /// Blogs searched by the first page: the stored preferences, with QUALICAST appended in the
        /// constructor.
        /// </summary>
        public List<EBlogs> Blogs { get; set; }

        /// <summary>
        /// These list view models are created once and reused for every search; ConfigurePage only
        /// replaces the collections they hold.
        /// </summary>
        public ListArticlesViewModel listArticlesViewModel { get; set; }
        public ListPodcastsViewModel listPodcastsViewModel { get; set; }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Re-evaluates CanExecuteSearchCommand, so the search command becomes enabled as
                // soon as the text is non-blank.
                SetProperty(ref _searchText, value);
                SearchCommand.ChangeCanExecute();
            }
        }
        /// <summary>
        /// Views holds one entry per kind of result found, in the same order as Buttons, so
        /// SelectedIndex points into both.
        /// </summary>
        private ObservableCollection<BaseViewModel> _views;

        public ObservableCollection<BaseViewModel> Views
        {
            get => _views;
            set => SetProperty(ref _views, value);
        }

        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                SetProperty(ref _selectedIndex, value);
                // Besides storing the index, this recolours the tab labels.
                SetSelectedButton(value);
            }
        }

        private ObservableCollection<View> _buttons;
        public ObservableCollection<View> Buttons
        {
            get => _buttons;
            set => SetProperty(ref _buttons, value);
        }

        private string _message;
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        private bool _messageVisible;
        public bool MessageVisible
        {
            get => _messageVisible;
            set => SetProperty(ref _messageVisible, value);
        }

        public Command SearchCommand { get; }
        public View btnArticles { get; set; }
        public View btnPodcasts { get; set; }

        public SearchViewModel(SearchPage page)
        {
            ThisPage = page;
            // Before any search the prompt message is shown in place of results.
            this.MessageVisible = true;
            Message = AppResources.SearchSomething;
            Views = new ObservableCollection<BaseViewModel>();
            Buttons = new ObservableCollection<View>();
            listArticlesViewModel = new ListArticlesViewModel(null);
            listPodcastsViewModel = new ListPodcastsViewModel(null);
            this.Blogs = Util.GetBlogsPreferences();
            // QUALICAST is added so the first page also finds podcasts; later podcast pages search
            // that blog alone.
            this.Blogs.Add(EBlogs.QUALICAST);
            SearchCommand = new Command(ExecuteSearchCommand, CanExecuteSearchCommand);

            // Tab labels: tapping one sets SelectedIndex, which recolours every label through
            // SetSelectedButton. Articles starts in the primary colour and podcasts in the
            // disabled one, matching the initial index 0.
            btnArticles = new Label
            {
                Text = AppResources.Articles,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 34,

            };
            btnArticles.SetDynamicResource(Button.TextColorProperty, "PrimaryTextColor");
            btnArticles.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    SelectedIndex = 0;
                })
            });

            btnPodcasts = new Label
            {
                Text = AppResources.Podcasts,
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 34,

            };
            btnPodcasts.SetDynamicResource(Button.TextColorProperty, "PrimaryDisableTextColor");
            btnPodcasts.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    SelectedIndex = 1;
                })
            });
        }

        bool _configured;
        public bool Configured
        {
            get => _configured;
            set => SetProperty(ref _configured, value);
        }

        private void ExecuteSearchCommand(object obj)
        {
            ConfigurePage();

        }

        private bool CanExecuteSearchCommand(object arg)
        {
            // Whitespace counts as empty, so text such as "   " keeps the search command disabled.
            if (string.IsNullOrWhiteSpace(SearchText)) return false;
            return true;
        }

        /// <summary>
        /// Load-more page counters. They are reset to 0 on each search and incremented before each
        /// fetch, so the first load-more asks for page 1.
        /// </summary>
        public int PageArticles { get; set; }
        public int PagePodcasts { get; set; }
        private async void ConfigurePage()
        {
            PageArticles = 0;
            PagePodcasts = 0;
            // Views, the page's buttons and Buttons are cleared together, so tab positions stay
            // aligned with the new results.
            Views.Clear();
            ThisPage.ClearButtons();
            Buttons.Clear();
            var searchPost = new List<Post>();
            // Later pages search for the text of this search, even if the box was edited since.
            var searchedText = SearchText;
            using (var conn = App.GetConnection())
            {
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    // Local results come first; API results are only appended to them.
                    searchPost = await new PostService(conn).Search(SearchText, Blogs, 0);

                    // Example: 12 local hits while online leads to a fetch of API page 0, and any
                    // post whose Hash is already among the 12 is skipped, so each Hash appears
                    // once. With 20 or more local hits, or when offline, only local results are
                    // used.
                    if (searchPost != null && searchPost.Count() < 20 && App.IsConnected)
                    {
                        (await new ApiSyncService(conn).SearchAPI(SearchText, Blogs, 0)).ForEach(post =>
                        {
                            if (searchPost.Any(p => p.Hash == post.Hash)) return;
                            searchPost.Add(post);
                        });
                    }
                }
                else
                {
                    // Text can only be blank here if it changed after the command ran. searchPost
                    // stays an empty list, so the count check below shows the same message.
                    Message = AppResources.SearchEmpty;
                    MessageVisible = true;
                }
            }

            // A null local result ends the search with no lists or tabs built, since Views was
            // already cleared above.
            if (searchPost == null) {
                Message = AppResources.SearchEmpty;
                MessageVisible = true;
                return;
            }

            if (searchPost.Count < 1)
            {
                Message = AppResources.SearchEmpty;
                MessageVisible = true;
            }
            else
            {
                MessageVisible = false;
            }

            // Every post not on the QUALICAST blog counts as an article.
            var listArticle = searchPost.Where(post => post.BlogId != EBlogs.QUALICAST).ToList();
            listArticlesViewModel.Articles = new InfiniteScrollCollection<Post>(listArticle)
            {
                OnLoadMore = async () =>
                {
                    // IsBusy is shared by both lists' load-more handlers and is cleared just
                    // before each one returns.
                    IsBusy = true;

                    // Later pages read the preferences again and do not use Blogs, so the
                    // podcast blog is left out here; any podcast rows are dropped by the filter
                    // below anyway.
                    var EBlogsArticle = Util.GetBlogsPreferences();

                    PageArticles += 1;
                    using (var conn = App.GetConnection())
                    {
                        var postsBuscados = await new PostService(conn).Search(searchedText, EBlogsArticle, PageArticles);

                        // Same top-up rule as the first page: the API is consulted only when
                        // online and the local page has fewer than 20 posts.
                        if (App.IsConnected && postsBuscados.Count() < 20)
                        {
                            (await new ApiSyncService(conn).SearchAPI(searchedText, EBlogsArticle, PageArticles)).ForEach(post =>
                            {
                                if (postsBuscados.Any(p => p.Hash == post.Hash)) return;
                                postsBuscados.Add(post);
                            });
                        }
                        var newList = postsBuscados.Where(post => post.BlogId != EBlogs.QUALICAST).ToList();
                        // Posts already in the list this page extends are left out, as on the first page.
                        newList.RemoveAll(post => listArticlesViewModel.Articles.Any(listed => listed.Hash == post.Hash));
                        IsBusy = false;
                        // The collection appends whatever is returned; an empty list adds nothing
                        // to the view.
                        return newList;
                    }
                }
            };
            var listPodcast = searchPost.Where(post => post.BlogId == EBlogs.QUALICAST).ToList();
            listPodcastsViewModel.Podcasts = new InfiniteScrollCollection<Post>(listPodcast)
            {
            
                OnLoadMore = async () =>
                {
                    IsBusy = true;

                    // Later podcast pages search only the QUALICAST blog.
                    var eBlogsQualicast = new List<EBlogs> { EBlogs.QUALICAST };

                    PagePodcasts += 1;
                    using (var conn = App.GetConnection())
                    {
                        var postPodcastsBuscado = await new PostService(conn).Search(searchedText, eBlogsQualicast, PagePodcasts);

                        if (App.IsConnected)
                        {
                            if (postPodcastsBuscado.Count() < 20)
                            {
                                (await new ApiSyncService(conn).SearchAPI(searchedText, eBlogsQualicast, PagePodcasts)).ForEach(post =>
                                {
                                    if (postPodcastsBuscado.Any(p => p.Hash == post.Hash)) return;
                                    postPodcastsBuscado.Add(post);
                                });
                            }
                        }
                        // Keeps only podcast posts, mirroring the split made on the first page.
                        var newList = postPodcastsBuscado.Where(post => post.BlogId == EBlogs.QUALICAST).ToList();
                        // Posts already in the list this page extends are left out, as on the first page.
                        newList.RemoveAll(post => listPodcastsViewModel.Podcasts.Any(listed => listed.Hash == post.Hash));
                        IsBusy = false;
                        return newList;
                    }
                }
            };

            // The articles tab is added before the podcasts tab. If only podcasts were found, the
            // podcasts tab takes index 0.
            if (searchPost.Any(post => post.BlogId != EBlogs.QUALICAST))
            {
                this.Views.Add(listArticlesViewModel);
                ThisPage.AddButton(btnArticles);
                Buttons.Add(btnArticles);
            }
            if (searchPost.Any(post => post.BlogId == EBlogs.QUALICAST))
            {
                this.Views.Add(listPodcastsViewModel);
                ThisPage.AddButton(btnPodcasts);
                Buttons.Add(btnPodcasts);
            }
            IsBusy = false;
            // Resetting to 0 selects and highlights whichever tab is first; with no tabs, no label
            // is highlighted.
            SelectedIndex = 0;
        }

        /// <summary>
        /// Gives the primary colour to the label at index and the disabled colour to all others, so
        /// an index with no label leaves every label disabled. It returns without work if Buttons
        /// has not been created yet.
        /// </summary>
        void SetSelectedButton(int index)
        {
            if (Buttons == null) return;

            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].SetDynamicResource(Button.TextColorProperty, i == index ? "PrimaryTextColor" : "PrimaryDisableTextColor");
            }
        }
    }
}
