/*
 * Fills an infinitely scrolling podcast list one page at a time from the local database. When a
 * page holds fewer than 15 rows, that page is fetched from the API first. LoadPodcasts and
 * LoadMorePodcasts share the Page counter, and each of them moves it on by one. Messages from
 * other view models reload the list after an episode is listened to, or put a new episode at the
 * top. Selecting an item opens the post reader and asks the API sync service for that post.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using SQLite;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using Preferences = LandeVel.Models.Preferences;

namespace LandeVel.ViewModels
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class PodcastsViewModel : BaseViewModel
    {
        /// <summary>
        /// The next page number to load, starting at 0. The podcast_listened handler resets it
        /// before reloading.
        /// </summary>
        public int Page;
        private Post _podcastSelected;
        private bool _canRefresh;
        private bool _isRefreshing;
        private bool _carouselIsRefreshing;
        private bool _isLoading;

        public InfiniteScrollCollection<Post> Podcasts { get; set; }

        public Post PodcastSelected {
            get => _podcastSelected;
            set {
                SetProperty(ref _podcastSelected, value);
                // Running the command and then setting the property back to null lets the same row
                // be tapped again. The nested call with null skips this block.
                if (PodcastSelected != null) {
                    SelectCommand.Execute(_podcastSelected);
                    PodcastSelected = null;
                }
            }
        }

        public bool CanRefresh {
            get => _canRefresh;
            set => SetProperty(ref _canRefresh, value);
        }

        public bool IsRefreshing {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool CarouselIsRefreshing {
            get => _carouselIsRefreshing;
            set => SetProperty(ref _carouselIsRefreshing, value);
        }

        public bool IsLoading {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public Command<Post> SelectCommand { get; set; }

        public Command RefreshCommand { get; set; }

        public PostService PostService { get; set; }

        public PodcastsViewModel()
        {
            CanRefresh = true;
            IsRefreshing = true;
            CarouselIsRefreshing = true;

            // The first page loads on a background task. Its list updates are sent to the main
            // thread inside LoadPodcasts.
            Task.Run(async () => {
                App.PrintNowTime("Antes de carregar os Podcasts");

                await LoadPodcasts();

                App.PrintNowTime("Depois de carregar os Podcasts");
            });

            PostService = new PostService(App.GetConnection());

            Podcasts = new InfiniteScrollCollection<Post> {
                OnLoadMore = async () => {
                    IsBusy = true;

                    // load the next page
                    var items = await LoadMorePodcasts();

                    IsBusy = false;

                    // return the items that need to be added
                    return items;
                }
            };

            SelectCommand = new Command<Post>(ExecuteSelectCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);

            MessagingCenter.Subscribe<PlayerViewModel>(this, "podcast_listened", (sender) => {
                Page = 0;
                Podcasts.Clear();
                LoadPodcasts();
            });
            
            MessagingCenter.Subscribe<PostsViewModel, Post>(this, "new_podcast", (sender, post) => {
                // An episode that is already listed is ignored. Otherwise it is flagged as new and
                // put first.
                if (Podcasts.Any(p => p.Hash == post.Hash))
                    return;

                post.IsNew = true;
                Podcasts.Insert(0, post);
            });
        }

        private void ExecuteSelectCommand(Post podcast)
        {
            // When offline, only downloaded episodes can be opened. Any other episode shows the
            // no-connection alert instead.
            if (!App.IsConnected && !Preferences.IsDownloaded(podcast.Hash))
            {
                Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Ok);
                return;
            }

            Application.Current.MainPage.Navigation.PushAsync(new PostReaderPage(podcast.Hash));

            using (var conn = App.GetConnection())
                new ApiSyncService(conn).GetPost(podcast.Hash);
        }

        private async void ExecuteRefreshCommand(object obj)
        {
            IsRefreshing = true;

            // With internet access, the user is only told that there are no more podcasts, and
            // LastSync is stamped. Without it, the no-connection alert is shown.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                using (var conn = App.GetConnection()) {
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoMorePodcasts, AppResources.Ok));

                    AppSettings.LastSync = DateTimeOffset.Now;
                }
            }
            else {
                IsRefreshing = false;
                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Ok));
            }

            IsRefreshing = false;
            
            // Stops further refreshes for 3 seconds after each one ends.
            CanRefresh = false;
            await Task.Delay(3000);
            CanRefresh = true;
        }

        public async Task LoadPodcasts()
        {
            List<Post> podcasts;

            using (var conn = App.GetConnection()) {
                podcasts = new PostService(conn).GetPodcasts(Page);

                // Se tiver menos do que 15, busca da API
                if (podcasts.Count() < 15) {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                        await new ApiSyncService(conn).GetPodcast(Page);
                        podcasts = new PostService(conn).GetPodcasts(Page);
                    }
                    else {
                        IsRefreshing = false;
                        Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Ok));
                    }
                }
            }

            // Adiciona os posts na lista
            Device.BeginInvokeOnMainThread(() => {
                foreach (var post in podcasts) {
                    if (App.PlayerViewModel.Post != null && App.PlayerViewModel.Post.Hash == post.Hash)
                        post.IsPlaying = true;

                    Podcasts.Add(post);
                }
            });

            // The counter moves on as soon as the additions are queued, possibly before they
            // appear in the list.
            Page++;

            IsRefreshing = false;
        }

        public async Task<List<Post>> LoadMorePodcasts()
        {
            using (var conn = App.GetConnection()) {
                // Waits one second before each extra page is read.
                await Task.Delay(1000);

                var podcasts = new PostService(conn).GetPodcasts(Page);

                // Se tiver menos do que 15, busca da API
                if (podcasts.Count < 15) {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                        await new ApiSyncService(conn).GetPodcast(Page);
                        podcasts = new PostService(conn).GetPodcasts(Page);
                    }
                    else {
                        IsRefreshing = false;
                        Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Ok));
                    }
                }

                Page++;
                return podcasts;
            }
        }

        public void RefreshPlayingCells()
        {
            var hashPlaying = App.PlayerViewModel.Post?.Hash;

            // When the player has no post, hashPlaying is null and the flag is cleared on every
            // row.
            Podcasts.ForEach(podcast => podcast.IsPlaying = podcast.Hash.Equals(hashPlaying));
        }
    }
}
