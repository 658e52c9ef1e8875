/*
 * Holds the state of the podcast player screen and the mini player, and turns button taps into
 * calls on the shared PodcastService instance. SetPagePost or SetPost loads an episode:
 * ResetPlayer stops the old one and clears the bound values, then InitPlayer hands the post to the
 * service and starts it. From then on the service's position, state and finish events drive the
 * time labels, the buffering flag and the listened mark. The menu commands change the episode's
 * download, favorite and list membership, and most of them go through IsLogged first.
 */
using System;
using System.Threading.Tasks;
using LandeVel.Models;
using LandeVel.Helpers;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Views;
using Xamarin.Forms;
using MonkeyTools.Helpers;
using System.Collections.Generic;
using Xamarin.Essentials;
using SQLite;
using Xamarin.Forms.Internals;
using Preferences = LandeVel.Models.Preferences;

namespace LandeVel.ViewModels
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class PlayerViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bound properties. Each setter goes through SetProperty, so the
        /// view is notified only when a value changes.
        /// </summary>
        private Post _post;
        private ImageSource _imgPodcast;
        private string _duration;
        private string _speedString;
        private double _durationSeconds;
        private double _currentTimeSeconds;
        private bool _playing;
        private bool _buffering;
        private bool _showingMiniPlayer;
        private string _currentTime;
        /// <summary>
        /// Becomes true on the first position event that arrives while Playing is set, and
        /// ResetPlayer clears it again.
        /// </summary>
        private bool _initialized;

        public Post Post
        {
            get => _post;
            set => SetProperty(ref _post, value);
        }

        public ImageSource ImgPodcast
        {
            get => _imgPodcast;
            set => SetProperty(ref _imgPodcast, value);
        }

        public string Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        public string SpeedString
        {
            get => _speedString;
            set => SetProperty(ref _speedString, value);
        }

        public double DurationSeconds
        {
            get => _durationSeconds;
            set => SetProperty(ref _durationSeconds, value);
        }

        public double CurrentTimeSeconds
        {
            get => _currentTimeSeconds;
            set => SetProperty(ref _currentTimeSeconds, value);
        }

        public bool Playing
        {
            get => _playing;
            set => SetProperty(ref _playing, value);
        }

        public bool Buffering
        {
            get => _buffering;
            set => SetProperty(ref _buffering, value);
        }

        public bool ShowingMiniPlayer
        {
            get => _showingMiniPlayer;
            set => SetProperty(ref _showingMiniPlayer, value);
        }

        public string CurrentTime
        {
            get => _currentTime;
            set => SetProperty(ref _currentTime, value);
        }

        public bool Initialized
        {
            get => _initialized;
            set => SetProperty(ref _initialized, value);
        }

        /// <summary>
        /// Set while the user holds the position slider, so that playback events do not overwrite
        /// the value being dragged.
        /// </summary>
        private bool IsDragging { get; set; }

        public Command ShareCommand { get; set; }
        public Command MenuCommand { get; set; }
        public Command BackwardCommand { get; set; }
        public Command ForwardCommand { get; set; }
        public Command SpeedCommand { get; set; }
        public Command DragStartedCommand { get; set; }
        public Command DragCompletedCommand { get; set; }
        public Command InfoCommand { get; set; }
        public Command PlaylistCommand { get; set; }
        public Command PlayPauseCommand { get; set; }
        public Command CloseMiniPlayerCommand { get; set; }

        /// <summary>
        /// Used by the backward and forward commands to run the page's button animations, so
        /// SetPagePost must run before those commands.
        /// </summary>
        public PlayerPage ThisPage { get; set; }
        /// <summary>
        /// Null when the player was not opened from a list. GetOptions checks it to offer either
        /// adding the episode to a list or removing it from this list.
        /// </summary>
        public MyList MyList { get; set; }

        public PlayerViewModel()
        {
            // Clears the bound values before the commands and event handlers exist.
            ResetPlayer();

            ShareCommand = new Command(ExecuteShareCommand);
            MenuCommand = new Command(ExecuteMenuCommand);
            BackwardCommand = new Command(ExecuteBackwardCommand);
            ForwardCommand = new Command(ExecuteForwardCommand);
            SpeedCommand = new Command(ExecuteSpeedCommand);
            DragStartedCommand = new Command(ExecuteDragStartedCommand);
            DragCompletedCommand = new Command(ExecuteDragCompletedCommand);
            InfoCommand = new Command(ExecuteInfoCommand);
            PlaylistCommand = new Command(ExecutePlaylistCommand);
            PlayPauseCommand = new Command(ExecutePlayPauseCommand);
            CloseMiniPlayerCommand = new Command(ExecuteCloseMiniPlayerCommand);

            // The handlers are registered on the shared service, so each instance of this view
            // model adds its own set.
            SetEventHandlers();

            Buffering = true;
        }

        public void OnAppearing()
        {
            // Refreshes the label from the service, because the speed may have changed while the
            // page was hidden. At 1.25 the label reads "1.25x" followed by the localized word.
            SpeedString = $"{PodcastService.Instance.Speed}x {AppResources.speed}";
        }

        public void SetPagePost(PlayerPage page, Post post, MyList myList)
        {
            // SetPost runs synchronously only up to its first await. MyList is therefore assigned
            // while the reset of the previous episode may still be running.
            ThisPage = page;
            SetPost(post);
            MyList = myList;
        }

        public async void SetPost(Post post)
        {
            if(post == null)
                return;

            // A downloaded episode keeps its image in Image as Base64 text, which is decoded here.
            // Otherwise Image is used directly as the image source.
            ImgPodcast = Preferences.IsDownloaded(post.Hash) ? Helpers.Util.ConvertBase64ToImageSource(post.Image) : post.Image;

            // Reopening the episode the service already holds updates only the image, so playback
            // and position carry on untouched.
            if(post.Hash == PodcastService.Podcast?.Hash) return;

            post.Title = Helpers.Util.FilterTitle(post.Title);

            Post = post;

            // Order matters here. The reset stops the previous episode and restores 1x speed
            // before the new post is handed to the service, so it is awaited.
            await ResetPlayer();

            InitPlayer();
        }

        /// <summary>
        /// The stop and pause calls may still be running when a caller that does not await this
        /// method executes its next statement.
        /// </summary>
        private async Task ResetPlayer()
        {
            Initialized = false;

            Buffering = true;

            CurrentTime = null;
            CurrentTimeSeconds = 0;

            Duration = null;
            // Holds 100 until SetDuration replaces it with the media's real length in seconds.
            DurationSeconds = 100;

            await PodcastService.Instance.StopPodcast();

            // Each new episode starts at normal speed, whatever speed was chosen for the last one.
            PodcastService.Instance.SetSpeed(1);
            SpeedString = $"{PodcastService.Instance.Speed}x {AppResources.speed}";

            await PodcastService.Instance.PausePodcast();
        }

        public async void InitPlayer()
        {
            Buffering = true;

            ShowingMiniPlayer = true;

            PodcastService.Instance.SetPodcast(Post);

            await PodcastService.Instance.InitPodcast();

            // Set only after InitPodcast completes. The position handler needs this flag before it
            // will mark the player as initialized.
            Playing = true;
        }

        public void SetEventHandlers()
        {
            PodcastService.Instance.OnPositionChanged((sender, e) =>
            {
                // The length is often not known when playback starts. It is retried on every tick
                // until SetDuration finds a positive length.
                if (string.IsNullOrEmpty(Duration))
                    SetDuration();

                if(Playing && !Initialized)
                    Initialized = true;

                SetCurrentTime();
            });

            PodcastService.Instance.OnStateChanged((sender, e) =>
            {
                // Any state change ends buffering. Only the Buffering state turns it back on, and
                // Playing and Paused leave it off.
                Buffering = false;

                switch (e.State)
                {
                    case MediaManager.Player.MediaPlayerState.Playing:
                    case MediaManager.Player.MediaPlayerState.Paused:
                        break;

                    case MediaManager.Player.MediaPlayerState.Buffering:
                        Buffering = true;
                        break;
                }
            });

            PodcastService.Instance.OnMediaItemFinished(async(sender, e) =>
            {
                await PodcastService.Instance.StopPodcast();
                // The button shows play again, and its first tap plays.
                Playing = false;
            });
        }

        public string TimeSpanToString(TimeSpan timeSpan)
        {
            // The format follows the length of the whole episode, not the value passed in, so
            // position and duration look alike. In a 1:05:00 episode, a position of 3:07 shows as
            // 00:03:07.
            return PodcastService.Instance.GetDuration().Hours > 0
                ? $@"{timeSpan:hh\:mm\:ss}"
                : $@"{timeSpan:mm\:ss}";
        }

        /// <summary>
        /// Counts whole seconds from the Hours, Minutes and Seconds parts only. For example, 1 h 2
        /// min 3.7 s gives 3 × 1 + 2 × 60 + 1 × 3600 = 3723.
        /// </summary>
        public long TimeSpanSeconds(TimeSpan timeSpan)
        {
            var hours = timeSpan.Hours;
            var minutes = timeSpan.Minutes;
            var seconds = timeSpan.Seconds;

            minutes += hours * 60;
            seconds += minutes * 60;

            return seconds;
        }

        private void SetDuration()
        {
            var duration = PodcastService.Instance.GetDuration();

            // Returns while the media has no known length. Duration then stays empty, so the
            // position handler calls this method again.
            if (duration.TotalSeconds <= 0) return;

            Duration = TimeSpanToString(duration);
            DurationSeconds = duration.TotalSeconds;
        }

        private void SetCurrentTime()
        {
            // While the user drags, the slider owns CurrentTimeSeconds.
            // ExecuteDragCompletedCommand later seeks to the value the drag left there.
            if (!IsDragging)
            {
                var position = PodcastService.Instance.Seek;

                CurrentTime = TimeSpanToString(position);
                CurrentTimeSeconds = TimeSpanSeconds(position);
            }

            var duration = PodcastService.Instance.GetDuration().Ticks;
            var currentTime = PodcastService.Instance.Seek.Ticks;

            // The episode counts as listened at 90% of its length. In a 40-minute episode, 36:00
            // or later marks it. A zero position is excluded so nothing is marked before playback
            // has a position, and a zero length until the media's length is known.
            if (currentTime == 0 || duration == 0 || currentTime < duration * 0.9) return;
            // The mark is recorded only once. If the service's SetRead returns false, nothing is
            // stored locally and no message goes out, so the next tick tries again.
            if (Preferences.IsRead(Post.Hash)) return;
            if (!PodcastService.Instance.SetRead(Post.Hash)) return;

            Preferences.AddPostInRead(Post.Hash);

            // PodcastsViewModel listens for this message and reloads its list from the first page.
            MessagingCenter.Send(this, "podcast_listened");
        }

        private async void ExecuteShareCommand(object obj)
        {
            await Share.RequestAsync(new ShareTextRequest { Uri = Post.Link, Title = Post.Title });
        }

        private async void ExecuteMenuCommand(object obj)
        {
            if (Post == null)
                return;

            // Three entries, each flipped by the current state: download or remove, favorite or
            // unfavorite, add to list or remove from list.
            var options = await GetOptions();

            var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.Menu, AppResources.Cancel, null, options);

            // A dismissed sheet gives null. Cancel returns its own text, which matches none of the
            // branches below.
            if (action == null) return;

            if (action.Equals(AppResources.Download))
                ExecuteDownloadCommand();
            else if (action.Equals(AppResources.RemoveFromDevice))
                ExecuteRemoveFromDeviceCommand();
            else if (action.Equals(AppResources.Favorite))
                ExecuteFavoriteCommand();
            else if (action.Equals(AppResources.Unfavorite))
                ExecuteUnfavoriteCommand();
            else if (action.Equals(AppResources.AddToList))
                ExecuteAddToListCommand();
            else if (action.Equals(AppResources.RemoveFromList))
                ExecuteRemoveFromListCommand();
        }

        private async Task<string[]> GetOptions()
        {
            var options = new List<string>();
            
            options.Add(Preferences.IsDownloaded(Post.Hash) ? AppResources.RemoveFromDevice : AppResources.Download);

            options.Add(Preferences.IsFavorite(Post.Hash) ? AppResources.Unfavorite : AppResources.Favorite);

            options.Add(MyList == null ? AppResources.AddToList : AppResources.RemoveFromList);

            return options.ToArray();
        }

        private async void ExecuteBackwardCommand(object obj)
        {
            // The state is read before stepping. If the episode was paused, it is paused again
            // after the step, so a paused episode stays paused.
            var wasPlaying = PodcastService.Instance.IsPlaying();

            await ThisPage.AnimateBackwardButton().ConfigureAwait(false);

            await PodcastService.Instance.StepBackward();

            if(wasPlaying) return;
            await PodcastService.Instance.PausePodcast();
        }

        private async void ExecuteForwardCommand(object obj)
        {
            var wasPlaying = PodcastService.Instance.IsPlaying();

            await ThisPage.AnimateForwardButton().ConfigureAwait(false);

            await PodcastService.Instance.StepForward();

            if(wasPlaying) return;
            await PodcastService.Instance.PausePodcast();
        }

        private async void ExecuteSpeedCommand(object obj)
        {
            var wasPlaying = PodcastService.Instance.IsPlaying();

            var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.PlaybackSpeed, AppResources.Cancel, null, "1x", "1.25x", "1.5x", "2x");

            // Starts from the current speed, so Cancel or a dismissed sheet sets the same speed
            // again and changes nothing.
            var speed = PodcastService.Instance.Speed;

            switch (action)
            {
                case "1x":
                    speed = 1.0f;
                    break;

                case "1.25x":
                    speed = 1.25f;
                    break;

                case "1.5x":
                    speed = 1.5f;
                    break;

                case "2x":
                    speed = 2.0f;
                    break;
            }

            PodcastService.Instance.SetSpeed(speed);
            SpeedString = $"{PodcastService.Instance.Speed}x {AppResources.speed}";

            if(wasPlaying) return;
            await PodcastService.Instance.PausePodcast();
        }

        private async void ExecuteDragStartedCommand(object obj)
        {
            IsDragging = true;
        }

        private async void ExecuteDragCompletedCommand(object obj)
        {
            IsDragging = false;
            // Seeks to whole seconds, because CurrentTimeSeconds is filled by TimeSpanSeconds or
            // by the slider.
            await PodcastService.Instance.SetPosition(TimeSpan.FromSeconds(CurrentTimeSeconds));
        }

        private async void ExecuteInfoCommand(object obj)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new PostReaderPage(Post.Hash));
        }

        private async void ExecutePlaylistCommand(object obj)
        {
            
        }

        private async void ExecutePlayPauseCommand(object obj)
        {
            if (Playing)
            {
                await PodcastService.Instance.PausePodcast();
            }
            else
            {
                await PodcastService.Instance.PlayPodcast();

                ShowingMiniPlayer = true;
            }

            // The flag flips only after the service call has been awaited. A tap that arrives
            // during the await still sees the old value.
            Playing = !Playing;
        }

        private async void ExecuteCloseMiniPlayerCommand(object obj)
        {
            await PodcastService.Instance.PausePodcast();
            ShowingMiniPlayer = false;
            // The episode stays loaded in the service. Only the mini player is hidden, and the
            // button returns to play.
            Playing = false;
        }

        private async void ExecuteFavoriteCommand()
        {
            if (!await IsLogged())
                return;

            // The local favorite mark is written first. The action time is then stored in UTC
            // through a short-lived database connection.
            Preferences.AddPostInFavorite(Post.Hash);

            using (var conn = App.GetConnection())
                new UserActionService(conn).SetDateFavored(Post.Hash, DateTimeOffset.UtcNow);

            Message.ShortAlert(AppResources.PostAddedToFavorites);
        }

        private async void ExecuteUnfavoriteCommand()
        {
            if(!await IsLogged()) return;

            // The list confirmation text is reused, with the localized Favorites name put in as
            // the list name.
            var message = string.Format(AppResources.ConfirmRemovePostFromList, Post.Title, AppResources.Favorites);

            if (!await Application.Current.MainPage.DisplayAlert(AppResources.Attention, message, AppResources.Yes, AppResources.No))
                return;

            Preferences.RemovePostInFavorite(Post.Hash);
            using (var conn = App.GetConnection())
            {
                new UserActionService(conn).SetDateRemovedFromFavorites(Post.Hash, DateTimeOffset.UtcNow);
            }

            Message.ShortAlert(AppResources.PostRemovedFromFavorites);
        }

        private async void ExecuteDownloadCommand()
        {
            if(!await IsLogged()) return;

            // An episode that is already downloaded only shows a notice. Otherwise the whole Post
            // is queued with the downloader.
            if (Preferences.IsDownloaded(Post.Hash))
                Message.ShortAlert(AppResources.Downloaded);
            else
                DownloaderService.Instance.AddToDownload(Post);
        }

        private async void ExecuteRemoveFromDeviceCommand()
        {
            var message = string.Format(AppResources.RemovePost, Post.Title);
            if (!await Application.Current.MainPage.DisplayAlert(AppResources.Attention, message, AppResources.Remove, AppResources.Keep))
                return;

            // The in-memory copy loses its content at once, before the stored download is deleted
            // and the removal time is recorded.
            Post.Content = string.Empty;

            using (var conn = App.GetConnection())
            {
                await new PostService(conn).DeletePostDownload(Post.Hash);
                
                new UserActionService(conn).SetDateRemovedFromDevice(Post.Hash, DateTimeOffset.UtcNow);
            }

            // A "change" message tells subscribers that the downloaded set has changed.
            MessagingCenter.Send(this, "change");

            Message.ShortAlert(AppResources.PostRemovedFromDevice);
        }

        private async void ExecuteAddToListCommand()
        {
            if(!await IsLogged()) return;

            await Application.Current.MainPage.Navigation.PushAsync(new SelectListPage(Post));
        }

        private async void ExecuteRemoveFromListCommand()
        {
            if(!await IsLogged()) return;

            // This option is offered only when MyList is not null, so MyList.Name is available
            // here.
            var message = string.Format(AppResources.ConfirmRemovePostFromList, Post.Title, MyList.Name);

            if (!await Application.Current.MainPage.DisplayAlert(AppResources.Attention, message, AppResources.Yes, AppResources.No))
                return;

            using (var conn = App.GetConnection())
            {
                var service = new MyListService(conn);

                if (await service.DeletePostFromList(MyList, Post))
                {
                    Message.ShortAlert(AppResources.PostRemovedFromList);
                    
                    // On success, two pages are popped off the navigation stack. On failure, the
                    // user stays put and an error alert is shown.
                    await Application.Current.MainPage.Navigation.PopAsync();
                    await Application.Current.MainPage.Navigation.PopAsync();
                    
                    return;
                }

                await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.ErrorRemovePostFromList, AppResources.Close);
            }
        }

        private async Task<bool> IsLogged()
        {
            // An empty user identifier means nobody is logged in. The method returns false even
            // when the login page is opened, so the user has to retry the action after logging in.
            if (string.IsNullOrEmpty(User.GetUserIdentifier()))
            {
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Attention, AppResources.NotConnectedLoginPopup, AppResources.ButtonLoginText, AppResources.Cancel))
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());

                return false;
            }

            return true;
        }
    }
}
