using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Views;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace LandeVel.ViewModels
{
    /// <summary>
    /// The podcasts of a list or of a search; as ListArticlesViewModel, with the playing cell
    /// marked.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ListPodcastsViewModel : BaseViewModel
    {
        public MyList MyList { get; set; }

        private InfiniteScrollCollection<Post> _podcasts = new InfiniteScrollCollection<Post>();
        public InfiniteScrollCollection<Post> Podcasts
        {
            get => _podcasts;
            set
            {
                SetProperty(ref _podcasts, value);
                RefreshPlayingCells();
            }
        }

        private Post _podcastSelected;
        public Post PodcastSelected
        {
            get => _podcastSelected;
            set
            {
                SetProperty(ref _podcastSelected, value);
                // Opens the episode's post and clears the selection, so it can be tapped again.
                if (PodcastSelected != null)
                {
                    Open(_podcastSelected);
                    PodcastSelected = null;
                }
            }
        }

        public ListPodcastsViewModel(MyList myList)
        {
            MyList = myList;
        }

        void Open(Post podcast)
        {
            // Offline, only a downloaded episode can be opened.
            if (!App.IsConnected && !Preferences.IsDownloaded(podcast.Hash))
            {
                Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Ok);
                return;
            }

            Application.Current.MainPage.Navigation.PushAsync(new PostReaderPage(podcast.Hash, MyList));
        }

        /// <summary>
        /// Marks as playing only the episode the player holds.
        /// </summary>
        public void RefreshPlayingCells()
        {
            var hashPlaying = App.PlayerViewModel?.Post?.Hash;

            if (Podcasts == null) return;

            foreach (var podcast in Podcasts)
                podcast.IsPlaying = podcast.Hash == hashPlaying;
        }
    }
}
