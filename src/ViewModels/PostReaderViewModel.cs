/*
 * Backs the page that shows one post: it loads the post, renders it as HTML for a web view, and
 * exposes commands for sharing, comments, playback, favorites, downloads, lists and marking as
 * read. OnAppearing sets the order of work: load the post (from the passed object, the local
 * SQLite store or the API), build the HTML, ensure a user-action row, record the read time, start
 * a one-minute read timer, and add toolbar items once. Many actions check login through IsLogged,
 * update Preferences and a UserActionService date in SQLite, then send "update_list" through
 * MessagingCenter. IsBusy stays true until the first load finishes, and while it is true the share
 * and menu commands do nothing.
 */
using MediaManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LandeVel.Enums;
using LandeVel.Helpers;
using LandeVel.Interfaces;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MonkeyTools.Helpers;
using System.Net.Http;
using SQLite;
using System.Timers;
using Microsoft.AppCenter.Crashes;
using Preferences = LandeVel.Models.Preferences;

namespace LandeVel.ViewModels
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class PostReaderViewModel : BaseViewModel
    {
        #region Properties

        private Post _post;
        /// <summary>
        /// The post being read; every command reads it, and it stays null when neither the store
        /// nor the API yields one.
        /// </summary>
        public Post Post
        {
            get => _post;
            set => SetProperty(ref _post, value);
        }

        /// <summary>
        /// Header image, set in LoadPost either from the raw Image value or from
        /// ConvertBase64ToImageSource depending on how the post was obtained.
        /// </summary>
        private ImageSource _imagePost;
        public ImageSource ImagePost
        {
            get => _imagePost;
            set => SetProperty(ref _imagePost, value);
        }

        private HtmlWebViewSource _webViewSource;
        /// <summary>
        /// Replaced as a whole by ShowPost each time the post is rendered.
        /// </summary>
        public HtmlWebViewSource WebViewSource
        {
            get => _webViewSource;
            set => SetProperty(ref _webViewSource, value);
        }

        private bool _isConnected;

        /// <summary>
        /// Taken once from App.IsConnected in the constructor; nothing in this class refreshes it
        /// afterwards.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        #endregion


        #region Commands

        public Command ShareCommand { get; set; }
        public Command MenuCommand { get; set; }
        public Command CommentCommand { get; set; }
        public Command PlayCommand { get; set; }
        public Command FavoriteCommand { get; set; }
        public Command UnfavoriteCommand { get; set; }
        public Command DownloadCommand { get; set; }
        public Command RemoveFromDeviceCommand { get; set; }
        public Command AddToListCommand { get; set; }
        public Command RemoveFromListCommand { get; set; }

        #endregion


        #region Variables

        /// <summary>
        /// The list the post was opened from, or null. Null means "Add to list" is offered,
        /// non-null means "Remove from list", and unfavoriting or removing from the list pops back
        /// to that list's page.
        /// </summary>
        public MyList MyList { get; set; }

        /// <summary>
        /// Toolbar items built in the constructor but only added to the page by SetButtons; their
        /// Priority values 0, 1 and 2 give share, comments and menu their relative order.
        /// </summary>
        private ToolbarItem _share;
        private ToolbarItem _menu;
        private ToolbarItem _comments;
        private bool _addButtonVisible;
        private bool _favoriteButtonVisible;
        private bool _downloadButtonVisible;
        /// <summary>
        /// The SQLite user-action row for this post, found or created by GetUserAction.
        /// </summary>
        private UserAction _userAction { get; set; }

        /// <summary>
        /// Fires once after 60 seconds on the page; its handler, SetRead, stops it first thing, so
        /// the repeating timer marks the post read only once.
        /// </summary>
        public Timer Timer { get; set; }

        public PostReaderPage ThisPage { get; set; }

        #endregion

        #region Constructors

        public PostReaderViewModel(PostReaderPage page, MyList myList)
        {
            _share = new ToolbarItem
            {
                IconImageSource = "share_variant",
                Priority = 0
            };

            _menu = new ToolbarItem
            {
                IconImageSource = "dots",
                Priority = 2
            };

            _comments = new ToolbarItem
            {
                IconImageSource = "comments",
                Priority = 1
            };

            // Starts busy so share and the menu ignore taps until LoadAndShowPost has filled Post.
            IsBusy = true;
            ThisPage = page;
            MyList = myList;            
            IsConnected = App.IsConnected;

            ShareCommand = new Command(ExecuteShareCommand);
            MenuCommand = new Command(ExecuteMenuCommand);
            CommentCommand = new Command(ExecuteCommentCommand);
            PlayCommand = new Command(ExecutePlayCommand);
            FavoriteCommand = new Command(ExecuteFavoriteCommand);
            UnfavoriteCommand = new Command(ExecuteUnfavoriteCommand);
            DownloadCommand = new Command(ExecuteDownloadCommand);
            RemoveFromDeviceCommand = new Command(ExecuteRemoveFromDeviceCommand);
            AddToListCommand = new Command(ExecuteAddToListCommand);
            RemoveFromListCommand = new Command(ExecuteRemoveFromListCommand);

            _share.Command = ShareCommand;
            _menu.Command = MenuCommand;
            _comments.Command = CommentCommand;

			// 60000 ms is one minute of reading before the post counts as read.
			Timer = new Timer(60000);
			Timer.Elapsed += (s, e) => SetRead();
		}



        #endregion

        #region Methods

        /// <summary>
        /// Guards SetButtons so returning to the page does not add the same toolbar items a second
        /// time.
        /// </summary>
        public bool ButtonsSet { get; set; }

        /// <summary>
        /// Steps run in sequence after the post load, because GetUserAction, SetTelemetryRead,
        /// StartTimer and SetButtons all prefer Post.Hash and StartTimer skips when Post is null.
        /// </summary>
        public async void OnAppearing(string hash, Post postSlug)
        {            
            await LoadAndShowPost(hash, postSlug);
            GetUserAction(hash);
            SetTelemetryRead(hash);
            StartTimer();
            if (!ButtonsSet)
            {
                SetButtons(hash);
            }
        }

        public bool AddButtonVisible
        {
            get => _addButtonVisible;
            set => SetProperty(ref _addButtonVisible, value);
        }

        public bool FavoriteButtonVisible
        {
            get => _favoriteButtonVisible;
            set => SetProperty(ref _favoriteButtonVisible, value);
        }

		public bool DownloadButtonVisible
		{
			get => _downloadButtonVisible;
			set => SetProperty(ref _downloadButtonVisible, value);
		}

		/// <summary>
		/// Each check uses the loaded post's hash when there is one and falls back to the hash
		/// passed in. Favorite and download buttons show only when the post is not already favored
		/// or downloaded; the add button shows only when the page was not opened from a list.
		/// </summary>
		public async void SetButtons(string hash)
        {
            AddButtonVisible = MyList == null;

            if (Preferences.IsFavorite(Post != null ? Post.Hash : hash))
            {
                FavoriteButtonVisible = false;
            }
            else
            {
                FavoriteButtonVisible = true;
            }

            if (Preferences.IsDownloaded(Post != null ? Post.Hash : hash))
            {
                DownloadButtonVisible = false;
            }
            else
            {
                DownloadButtonVisible = true;
            }

            // Share and comments are always added; the menu needs a loaded non-QUALICAST post
            // because GetOptions reads Post.Hash.
            ThisPage.AddToolbarItem(_share);

            if (Post != null && Post.BlogId != EBlogs.QUALICAST)
            {
                ThisPage.AddToolbarItem(_menu);
            }

            ThisPage.AddToolbarItem(_comments);
            
            ButtonsSet = true;
        }

		public void StartTimer()
		{
			// QUALICAST posts, and a post that could not be loaded, never start the read timer, so
			// they are not marked read by time spent on the page.
			if (Post == null || Post.BlogId == EBlogs.QUALICAST)
			{
				return;
			}

			Timer?.Start();
		}

		/// <summary>
		/// Unlike StartTimer, a null Post does not return early here, so the timer is still
		/// stopped.
		/// </summary>
		public void StopTimer()
		{
			if (Post != null && Post.BlogId == EBlogs.QUALICAST)
			{
				return;
			}

			Timer?.Stop();
		}

		/// <summary>
		/// Called from the timer's Elapsed event or from MarkAsRead; stopping first keeps a
		/// repeating tick from marking the post again.
		/// </summary>
		private void SetRead()
		{
			Timer?.Stop();            
			Preferences.AddPostInRead(Post.Hash);
			// Subscribers to "update_list" refresh their lists to show the new read state.
			MessagingCenter.Send(this, "update_list");
		}

        /// <summary>
        /// Does nothing for an anonymous user (blank User.Name). Otherwise it reuses the existing
        /// row for the post, or creates one keyed by the post hash or the passed hash.
        /// </summary>
        private void GetUserAction(string hash)
        {
			if (string.IsNullOrWhiteSpace(User.Name)) return;
			using (SQLiteConnection conn = App.GetConnection())
			{
				UserActionService Service = new UserActionService(conn);
				try
				{
					// The lookup only runs when the post loaded; without it a value left from an
					// earlier call is kept if present.
					if (Post != null)
					{
						_userAction = Service.GetByPostHash(Post.Hash);
					}

					if (_userAction != null)
					{
						return;
					}

					_userAction = new UserAction();
					_userAction.PostHash = Post != null ? Post.Hash : hash;
					Service.Create(_userAction);
				}
				catch (Exception ex)
				{
					// Any failure in lookup or create still ends with a fresh row being created,
					// and the exception is reported to App Center.
					_userAction = new UserAction { PostHash = Post != null ? Post.Hash : hash };
					Service.Create(_userAction);
					Crashes.TrackError(ex);
				}
			}             
        }

        /// <summary>
        /// Stamps the read time in UTC on the user-action row; skipped for an anonymous user like
        /// GetUserAction.
        /// </summary>
        public void SetTelemetryRead(string hash)
        {
			if (string.IsNullOrWhiteSpace(User.Name)) return;
			using (SQLiteConnection conn = App.GetConnection())
			{
				UserActionService Service = new UserActionService(conn);
				Service.SetDateRead(Post != null ? Post.Hash : hash, DateTimeOffset.UtcNow);
			}
        }

        private async Task LoadPost(string hash, Post postSlug)
        {
            // A post handed in by the caller is used as is, with no store or API lookup. A
            // downloaded post keeps its image as base64 data, so only then is it converted.
            if (postSlug != null)
            {
                Post = postSlug;

                if ((Preferences.IsDownloaded(Post.Hash)))
                {
                    ImagePost = Post.Image.ConvertBase64ToImageSource();
                }
                else
                {
                    ImagePost = Post.Image;
                }
            }
            else
            {
                // Without a passed post, the local store is tried first by hash.
                using (SQLiteConnection conn = App.GetConnection())
                {
                    PostService ServicePost = new PostService(conn);
                    Post = ServicePost.GetByHash(hash);
                }

                // Completar informacoes pegando do servidor
                if (Post == null || string.IsNullOrWhiteSpace(Post.Content))
                {
                    var apiSyncService = new ApiSyncService(null);

                    Post post = await apiSyncService.GetPost(hash);

                    // A failed fetch gives a post without a hash: the stored one, if any, stays.
                    Post = post.Hash != null ? post : Post;

                    ImagePost = Post?.Image;
                }

                // A post marked downloaded but still without content is queued again so the
                // downloader can fill it.
                if (Post != null && Preferences.IsDownloaded(hash) && string.IsNullOrWhiteSpace(Post.Content))
                {
                    DownloaderService.Instance.AddToDownload(Post);
                }

                // ConvertBase64ToImageSource takes a web address as a link and anything else as
                // base64 data.
                if (Post != null)
                {
                    ImagePost = Post.Image.ConvertBase64ToImageSource();
                }
            }
        }

        /// <summary>
        /// Does nothing while Post is null. Authors are loaded from the store only when the post
        /// does not carry them already.
        /// </summary>
        public void ShowPost()
        {
            StringBuilder sbAuthorsName = new StringBuilder();
            
            if (Post == null)
            {
                return;
            }

            using (SQLiteConnection conn = App.GetConnection())
            {
                if (Post.Authors == null)
                {
                    AuthorService ServiceAuthor = new AuthorService(conn);
                    Post.Authors = ServiceAuthor.GetByHashes(Post.AuthorHash);
                }

                // Names are joined with ", " except after the last, so authors A, B and C give "A,
                // B, C".
                Post.Authors?.ForEach(p =>
                {
                    sbAuthorsName.Append(p == Post.Authors.Last() ? p.Name : p.Name + ", ");
                });
            }

            // The author line and the post content share one span, prefixed by "Por <names> em
            // <date>".
            string autor = $"<span id=\"AuthorData\">Por <b>{sbAuthorsName.ToString()}</b> em <b>{string.Format("{0:dd/MM/yyy}", Post.Date)}</b>{Post.Content}</span>";            
            // The stylesheet follows the dark mode preference at render time; a later change needs
            // ShowPost to run again.
            string styleSheet = Models.Preferences.DarkMode ? "style_dark.css" : "style.css";
			StringBuilder html = new StringBuilder();
			html.Append("<HTML><HEAD>" + "<LINK href=\"" + styleSheet + "\" type =\"text/css\" rel=\"stylesheet\"/>" + "<LINK href=\"Montserrat/Montserrat-Regular.ttf\" rel=\"stylesheet\"/>" + "</HEAD><body>");
            html.Append(autor);
            html.Append("</body></HTML>");            
            // The style, font and other links in the HTML are relative, so the platform's IBaseUrl
            // is what lets the web view resolve them.
            WebViewSource = new HtmlWebViewSource { BaseUrl = DependencyService.Get<IBaseUrl>().Get(), Html = html.ToString() };
        }

        /// <summary>
        /// IsBusy is cleared only after both steps, so it also clears when the post could not be
        /// loaded and ShowPost returned early.
        /// </summary>
        public async Task LoadAndShowPost(string hash, Post postSlug)
        {            
            await LoadPost(hash, postSlug);
            ShowPost();
            IsBusy = false;
        }

        #endregion

        #region Functions

        private async void ExecuteCommentCommand()
        {
            if (!await IsLogged())
            {
                return;
            }

            await Application.Current.MainPage.Navigation.PushAsync(new CommentsPage(Post));
        }

        /// <summary>
        /// Ignored while busy because Post may not be loaded yet.
        /// </summary>
        private async void ExecuteShareCommand(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = Post.Link,
                Title = Post.Title
            });
        }

        /// <summary>
        /// Ignored while busy for the same reason. The action sheet returns the chosen label, or
        /// null when dismissed; the Cancel label matches no branch below, so it also does nothing.
        /// </summary>
        private async void ExecuteMenuCommand(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            var option = await GetOptions();

            string action = await Application.Current.MainPage.DisplayActionSheet(null, AppResources.Cancel, null, option);

            if (action == null)
            {
                return;
            }

            if (action.Equals(AppResources.Download))
            {
                ExecuteDownloadCommand();
            }
            else if (action.Equals(AppResources.RemoveFromDevice))
            {
                ExecuteRemoveFromDeviceCommand();
            }
            else if (action.Equals(AppResources.Favorite))
            {
                ExecuteFavoriteCommand();
            }
            else if (action.Equals(AppResources.Unfavorite))
            {
                ExecuteUnfavoriteCommand();
            }
            else if (action.Equals(AppResources.AddToList))
            {
                ExecuteAddToListCommand();
            }
            else if (action.Equals(AppResources.RemoveFromList))
            {
                ExecuteRemoveFromListCommand();
            }
            else if (action.Equals(AppResources.MarkAsRead))
            {
                MarkAsRead();
            }
        }

        /// <summary>
        /// Playback is refused while the post is still in the download queue, so the player never
        /// opens a half-downloaded post.
        /// </summary>
        private async void ExecutePlayCommand(object obj)
        {
            if (Post == null)
            {
                return;
            }

            if (AppSettings.DownloadQueue.Contains(Post.Hash))
            {
                Message.ShortAlert(AppResources.DownloadingPost);
                return;
            }

            await Application.Current.MainPage.Navigation.PushAsync(new PlayerPage(Post, MyList));
        }

        /// <summary>
        /// Each entry reflects current state; for example a downloaded, unfavored, unread post
        /// opened outside a list gives RemoveFromDevice, Favorite, AddToList and MarkAsRead.
        /// </summary>
        private async Task<string[]> GetOptions()
        {
            List<string> list = new List<string>();
            list.Add(Preferences.IsDownloaded(Post.Hash) ? AppResources.RemoveFromDevice : AppResources.Download);
            list.Add(Preferences.IsFavorite(Post.Hash) ? AppResources.Unfavorite : AppResources.Favorite);
            list.Add(MyList == null ? AppResources.AddToList : AppResources.RemoveFromList);
            if (!Preferences.IsRead(Post.Hash))
            {
                list.Add(AppResources.MarkAsRead);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Saves the favorite in Preferences and stamps the favored date, then hides the favorite
        /// button and tells lists to refresh.
        /// </summary>
        private async void ExecuteFavoriteCommand()
        {
            if (!await IsLogged())
            {
                return;
            }

            Preferences.AddPostInFavorite(Post.Hash);
			using (SQLiteConnection conn = App.GetConnection())
			{
				UserActionService Service = new UserActionService(conn);
				Service.SetDateFavored(Post.Hash, DateTimeOffset.UtcNow);
			}

            FavoriteButtonVisible = false;
            Message.ShortAlert(AppResources.PostAddedToFavorites);

            MessagingCenter.Send(this, "update_list");
        }

        /// <summary>
        /// Asks for confirmation before removing; the message names the post and the Favorites
        /// list.
        /// </summary>
        private async void ExecuteUnfavoriteCommand()
        {
            if (!await IsLogged())
            {
                return;
            }

            string message = string.Format(AppResources.ConfirmRemovePostFromList, Post.Title, AppResources.Favorites);
            if (!await Application.Current.MainPage.DisplayAlert(AppResources.Attention, message, AppResources.Yes, AppResources.No))
            {
                return;
            }

            Preferences.RemovePostInFavorite(Post.Hash);
			using (SQLiteConnection conn = App.GetConnection())
			{
				UserActionService Service = new UserActionService(conn);
				Service.SetDateRemovedFromFavorites(Post.Hash, DateTimeOffset.UtcNow);
            }

            // When opened from a list, the page is left so that list can show the change.
            if (MyList != null)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }

            FavoriteButtonVisible = true;
            Message.ShortAlert(AppResources.PostRemovedFromFavorites);

            MessagingCenter.Send(this, "update_list");
        }

        /// <summary>
        /// The download button is hidden in both branches: the post is either already on the device
        /// or now queued.
        /// </summary>
        private async void ExecuteDownloadCommand()
        {
            if (!await IsLogged())
            {
                return;
            }

            if (Preferences.IsDownloaded(Post.Hash))
            {
                Message.ShortAlert(AppResources.Downloaded);
            }
            else
            {
                DownloaderService.Instance.AddToDownload(Post);
            }

            DownloadButtonVisible = false;
        }

        /// <summary>
        /// No login check here. Removal is refused while the post is still downloading, and
        /// otherwise needs confirmation.
        /// </summary>
        private async void ExecuteRemoveFromDeviceCommand()
        {
            if (AppSettings.DownloadQueue.Contains(Post.Hash))
            {
                Message.ShortAlert(AppResources.DownloadingPost);
                return;
            }

            string message = string.Format(AppResources.RemovePost, Post.Title);
            if (!await Application.Current.MainPage.DisplayAlert(AppResources.Attention, message, AppResources.Remove, AppResources.Keep))
            {
                return;
            }

            using (SQLiteConnection conn = App.GetConnection())
            {
                PostService ServicePost = new PostService(conn);
                // The stored download is deleted before the removal date is stamped on the
                // user-action row.
                await ServicePost.DeletePostDownload(Post.Hash);
                UserActionService Service = new UserActionService(conn);
                Service.SetDateRemovedFromDevice(Post.Hash, DateTimeOffset.UtcNow);
            }

            MessagingCenter.Send(this, "update_list");
            DownloadButtonVisible = true;
            Message.ShortAlert(AppResources.PostRemovedFromDevice);
        }

        private async void ExecuteAddToListCommand()
        {
            if (!await IsLogged())
            {
                return;
            }

            await Application.Current.MainPage.Navigation.PushAsync(new SelectListPage(Post));
        }

        /// <summary>
        /// Only offered when MyList is set, since the message and delete both use it.
        /// </summary>
        private async void ExecuteRemoveFromListCommand()
        {
            if (!await IsLogged())
            {
                return;
            }

            string message = string.Format(AppResources.ConfirmRemovePostFromList, Post.Title, MyList.Name);

            if (!await Application.Current.MainPage.DisplayAlert(AppResources.Attention, message, AppResources.Yes, AppResources.No))
            {
                return;
            }

            using (SQLiteConnection conn = App.GetConnection())
            {
                MyListService Service = new MyListService(conn);
                var result = await Service.DeletePostFromList(MyList, Post);

                // On success the page closes, since the post no longer belongs to the list it was
                // opened from; on failure an error alert is shown and the page stays.
                if (result)
                {
                    Message.ShortAlert(AppResources.PostRemovedFromList);
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.ErrorRemovePostFromList, AppResources.Close);
                }
            }
        }

        /// <summary>
        /// Goes through SetRead, so the read timer also stops.
        /// </summary>
        private void MarkAsRead()
        {
            Message.ShortAlert(AppResources.PostMarkedAsRead);
            SetRead();
        }

        /// <summary>
        /// With no user identifier it offers the login page but still returns false, so the
        /// requested action does not run even if the user logs in; they must tap again.
        /// </summary>
        private async Task<bool> IsLogged()
        {
            if (string.IsNullOrEmpty(User.GetUserIdentifier()))
            {
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Attention, AppResources.NotConnectedLoginPopup, AppResources.ButtonLoginText, AppResources.Cancel))
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion
    }
}
