/*
 * Shows one list's posts in an articles tab and a podcasts tab, and offers rename and delete from
 * a menu. OnAppearing reads the list's hash string, from the preferences for the built-in lists or
 * from the database for the user's own. It resolves each hash to a stored post, fetches the rest
 * from the API when online, then rebuilds Views, Buttons and the page's button row together.
 * ThisPage must be set before OnAppearing runs, since the rebuild calls its ClearButtons and
 * AddButton.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LandeVel.Enums;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace LandeVel.ViewModels
{
    /// <summary>
    /// One list opened: its articles and podcasts as tabs, rename and delete in the menu.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class MyListPostsViewModel : BaseViewModel
    {
        public MyListPostsPage ThisPage { get; set; }
        public MyList MyList { get; set; }

        /// <summary>
        /// Views and Buttons are filled in the same order in OnAppearing, so Buttons[n] is the tab
        /// button for Views[n].
        /// </summary>
        public ObservableCollection<BaseViewModel> Views { get; } = new ObservableCollection<BaseViewModel>();
        public List<View> Buttons { get; } = new List<View>();

        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            // Each change passes the new index and the button row to SetSelectedButton, so the
            // highlighted button follows the index.
            set => SetProperty(ref _selectedIndex, value, onChanged: () => SetSelectedButton(Buttons, value));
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

        public Command MenuCommand { get; }

        public MyListPostsViewModel(MyListPostsPage page, MyList myList)
        {
            ThisPage = page;
            MyList = myList;
            // The text never changes; MessageVisible decides whether it shows.
            Message = AppResources.EmptyListPosts;
            MenuCommand = new Command(ExecuteMenuCommand);
        }

        /// <summary>
        /// Favorites and Downloads have no identifier: their posts are read from the preferences.
        /// </summary>
        bool IsBuiltIn => string.IsNullOrEmpty(MyList.Identifier);

        /// <summary>
        /// Reads the list again and rebuilds the tabs, so posts removed or added elsewhere show.
        /// </summary>
        public async void OnAppearing()
        {
            var posts = new List<Post>();
            using (var conn = App.GetConnection())
            {
                // A built-in list is told apart by its localized name: Favorites reads
                // FavoritePosts, and any other built-in list reads DownloadPosts.
                if (IsBuiltIn)
                    MyList.Posts = MyList.Name == AppResources.Favorites ? Preferences.FavoritePosts : Preferences.DownloadPosts;
                else
                    MyList.Posts = new MyListService(conn).GetByIdentifier(MyList.Identifier)?.Posts ?? MyList.Posts;

                // Posts holds hashes joined by colons. For example, "a1::b2:a1" gives ["a1",
                // "b2"]: empty entries are dropped and repeats removed, keeping first order. A
                // null string gives an empty list.
                var hashes = (MyList.Posts ?? "").Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();

                var postService = new PostService(conn);
                foreach (var hash in hashes)
                {
                    // A hash with no stored post is skipped here and counted as missing below.
                    var post = postService.GetByHash(hash);
                    if (post != null)
                        posts.Add(post);
                }

                // Posts not stored on the device are fetched from the API; this closes conn, its
                // last use here.
                var missing = hashes.Where(hash => posts.All(p => p.Hash != hash)).ToList();
                // Offline, the missing posts are simply left out, so the tabs show only what is
                // stored. Online, they are requested in the same colon-joined form.
                if (missing.Any() && App.IsConnected)
                    posts.AddRange(await new ApiSyncService(conn).GetPostByList(string.Join(":", missing)));
            }

            // The reader gets the list only for the user's own lists; the built-in ones are left by
            // unfavouriting or removing from the device.
            var readerList = IsBuiltIn ? null : MyList;

            // All three collections are emptied together so that button and view indices stay in
            // step.
            Views.Clear();
            Buttons.Clear();
            ThisPage.ClearButtons();

            // Posts of the QUALICAST blog go to the podcasts tab and all others to articles. A tab
            // is added only when it has posts, so the podcasts tab can be index 0.
            var articles = posts.Where(p => p.BlogId != EBlogs.QUALICAST).ToList();
            if (articles.Any())
            {
                Views.Add(new ListArticlesViewModel(readerList) { Articles = new InfiniteScrollCollection<Post>(articles) });
                AddButton(AppResources.Articles);
            }

            var podcasts = posts.Where(p => p.BlogId == EBlogs.QUALICAST).ToList();
            if (podcasts.Any())
            {
                Views.Add(new ListPodcastsViewModel(readerList) { Podcasts = new InfiniteScrollCollection<Post>(podcasts) });
                AddButton(AppResources.Podcasts);
            }

            // The empty message shows only when no post was resolved, which includes a list whose
            // posts were all missing while offline.
            MessageVisible = !posts.Any();
            // Each rebuild returns to the first tab.
            SelectedIndex = 0;
            SetSelectedButton(Buttons, 0);
        }

        void AddButton(string text)
        {
            // The index is read before the Add, so it is this button's position. The lambda
            // captures this call's local, so each button selects its own tab.
            int index = Buttons.Count;
            var label = TabButton(text, () => SelectedIndex = index);
            Buttons.Add(label);
            ThisPage.AddButton(label);
        }

        async void ExecuteMenuCommand()
        {
            // Cancel or a dismissed sheet matches neither branch, and nothing happens.
            var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.Menu, AppResources.Cancel, null, AppResources.Rename, AppResources.Remove);

            if (action == AppResources.Rename)
            {
                await PopupNavigation.Instance.PushAsync(new RenameListPopup(MyList, this));
            }
            else if (action == AppResources.Remove)
            {
                bool deleted;
                // The connection is disposed before navigating or alerting.
                using (var conn = App.GetConnection())
                    deleted = await new MyListService(conn).Delete(MyList);

                // On success this page is popped, since its list no longer exists.
                if (deleted)
                    await Application.Current.MainPage.Navigation.PopAsync();
                else
                    await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.CantLoadTryAgain, AppResources.Close);
            }
        }
    }
}
