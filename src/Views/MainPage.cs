using LandeVel.Helpers;
using LandeVel.Services;
using Xamarin.Forms;

namespace LandeVel.Views
{
    /// <summary>
    /// The main tabs: feed, lists and profile.
    /// </summary>
    public class MainPage : TabbedPage
    {
        /// <summary>
        /// The last main page built, so views inside the feed can reach its swipe switch.
        /// </summary>
        public static MainPage Current { get; private set; }

        private readonly string _url;
        private readonly FeedPage _feedPage;
        private bool _shown;

        public MainPage(string url)
        {
            Current = this;
            _url = url;

            SetDynamicResource(BarBackgroundColorProperty, "TabBarBackgroundColor");
            SetDynamicResource(SelectedTabColorProperty, "TabBarSelectedColor");
            SetDynamicResource(UnselectedTabColorProperty, "TabBarUnselectedColor");

            _feedPage = new FeedPage();
            Children.Add(_feedPage);
            Children.Add(new MyListPage());
            Children.Add(new ProfilePage());

            // The navigation bar shows the tabbed page's title, so it follows the shown tab.
            Title = _feedPage.Title;
            CurrentPageChanged += (s, e) => Title = CurrentPage?.Title;
        }

        public void DisableSwipeFeedPage()
        {
            _feedPage.DisableSwipe();
        }

        public void EnableSwipeFeedPage()
        {
            _feedPage.EnableSwipe();
        }

        /// <summary>
        /// The first time only: opens the launch link, and online sends the actions and lists
        /// still waiting.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_shown)
                return;
            _shown = true;

            if (!string.IsNullOrWhiteSpace(_url))
                await Util.OpenUrl(_url);

            if (App.IsConnected)
            {
                using (var conn = App.GetConnection())
                    await new ApiSyncService(conn).SendTelemetry();
                using (var conn = App.GetConnection())
                    await new ApiSyncService(conn).SendDontSyncMyList();
            }
        }
    }
}
