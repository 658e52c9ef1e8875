/*
 * Builds the feed screen and binds it to a FeedViewModel made from this page and its resources.
 * Messages from the profile page, post reader and app trigger a reload. Each appearance loads
 * posts and refreshes playing podcast cells, while public methods add views to the button
 * container and toggle carousel swiping.
 */
using LandeVel.Helpers;
using LandeVel.Resources;
using LandeVel.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PanCardView.Controls;
using LandeVel.ViewModels;
using LandeVel.Services;
using FFImageLoading.Forms;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedPage : ContentPage
    {
        FeedViewModel ViewModel { get; set; }

        public FeedPage()
        {
            InitializeComponent();

            Title = AppResources.Feed;

            var i = new PanCardView.Controls.IndicatorItemView();

            // Created before the toolbar item, which takes its command from the view model.
            ViewModel = new FeedViewModel(this, Resources);

            var refreshItem = new ToolbarItem
            {
                IconImageSource = "refresh",
                Command = ViewModel.RefreshCommand,
                Priority = 1
            };

            // Only Android gets the refresh toolbar button.
            if (Device.RuntimePlatform == Device.Android)
            {
                ToolbarItems.Add(refreshItem);
            }

            NavigationPage.SetHasNavigationBar(this, true);

            BindingContext = ViewModel;

            MessagingCenter.Subscribe<ProfilePage>(this, "change", (sender) =>
            {
                ViewModel.Reload();
            });

            MessagingCenter.Subscribe<PostReaderViewModel>(this, "update_list", (sender) =>
            {
                ViewModel.Reload();
            });

            // Two sender types share the "update_list" message name, so each needs its own
            // subscription.
            MessagingCenter.Subscribe<App>(this, "update_list", (sender) =>
            {
                ViewModel.Reload();
            });
        }

        public void AddButton(View button)
        {
            buttonsContainer.Children.Add(button);
        }

        public void DisableSwipe()
        {
            carouselView.IsPanInteractionEnabled = false;
        }

        /// <summary>
        /// Undoes DisableSwipe so users can pan between carousel cards again.
        /// </summary>
        public void EnableSwipe()
        {
            carouselView.IsPanInteractionEnabled = true;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so posts load again after returning from another page.
            ViewModel.PostsViewModel.Load();
            ViewModel.PodcastsViewModel.RefreshPlayingCells();

        }
    }
}
