using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Views;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace LandeVel.ViewModels
{
    /// <summary>
    /// The articles of a list or of a search. MyList is handed to the reader, which then offers
    /// removal from that list; null for a search.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ListArticlesViewModel : BaseViewModel
    {
        public MyList MyList { get; set; }

        private InfiniteScrollCollection<Post> _articles = new InfiniteScrollCollection<Post>();
        public InfiniteScrollCollection<Post> Articles
        {
            get => _articles;
            set => SetProperty(ref _articles, value);
        }

        private Post _postSelected;
        public Post PostSelected
        {
            get => _postSelected;
            set
            {
                SetProperty(ref _postSelected, value);
                // Opens the post and clears the selection, so the same row can be tapped again.
                if (PostSelected != null)
                {
                    Open(_postSelected);
                    PostSelected = null;
                }
            }
        }

        public ListArticlesViewModel(MyList myList)
        {
            MyList = myList;
        }

        void Open(Post post)
        {
            // Offline, only a downloaded post can be opened.
            if (!App.IsConnected && !Preferences.IsDownloaded(post.Hash))
            {
                Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Close);
                return;
            }

            Application.Current.MainPage.Navigation.PushAsync(new PostReaderPage(post.Hash, MyList));
        }
    }
}
