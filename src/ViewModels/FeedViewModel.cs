using System.Collections.ObjectModel;
using LandeVel.Resources;
using LandeVel.Views;
using Xamarin.Forms;

namespace LandeVel.ViewModels
{
    /// <summary>
    /// The feed's two tabs, articles and podcasts, with their header labels.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class FeedViewModel : BaseViewModel
    {
        public FeedPage ThisPage { get; set; }

        public PostsViewModel PostsViewModel { get; set; }
        public PodcastsViewModel PodcastsViewModel { get; set; }

        public ObservableCollection<BaseViewModel> Views { get; set; }
        public ObservableCollection<View> Buttons { get; set; }

        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value, onChanged: () => SetSelectedButton(Buttons, value));
        }

        public Command SearchCommand { get; }
        public Command RefreshCommand { get; }

        /// <summary>
        /// The page's resources hold the tab templates, which the page's carousel uses itself.
        /// </summary>
        public FeedViewModel(FeedPage page, ResourceDictionary resources)
        {
            ThisPage = page;

            PostsViewModel = new PostsViewModel();
            PodcastsViewModel = new PodcastsViewModel();
            Views = new ObservableCollection<BaseViewModel> { PostsViewModel, PodcastsViewModel };

            Buttons = new ObservableCollection<View>
            {
                TabButton(AppResources.Articles, () => SelectedIndex = 0),
                TabButton(AppResources.Podcasts, () => SelectedIndex = 1)
            };
            foreach (var button in Buttons)
                ThisPage.AddButton(button);
            SetSelectedButton(Buttons, 0);

            SearchCommand = new Command(() => Application.Current.MainPage.Navigation.PushAsync(new SearchPage()));
            RefreshCommand = new Command(ExecuteRefreshCommand);
        }

        /// <summary>
        /// Refreshes the tab shown; Android has no pull-to-refresh, so its toolbar item calls this.
        /// </summary>
        void ExecuteRefreshCommand()
        {
            if (SelectedIndex == 0)
            {
                PostsViewModel.IsRefreshing = true;
                PostsViewModel.RefreshCommand.Execute(null);
            }
            else
            {
                PodcastsViewModel.RefreshCommand.Execute(null);
            }
        }

        /// <summary>
        /// Reads the posts again from the first page, e.g. after the blog filter changed.
        /// </summary>
        public async void Reload()
        {
            PostsViewModel.Page = 0;
            PostsViewModel.Posts.Clear();
            await PostsViewModel.LoadPosts();
        }
    }
}
