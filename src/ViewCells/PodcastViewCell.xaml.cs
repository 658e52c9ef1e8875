/*
 * Displays one podcast post as a list cell whose play and pause controls follow the app-wide
 * player view model. A tap hands the post to the player, toggles playback, then asks the parent
 * list's view model to refresh its playing cells.
 */
using System;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PodcastViewCell : ViewCell
    {
        public PodcastViewCell()
        {
            InitializeComponent();

            // Binding these controls to the shared player, not the post, keeps every cell's
            // play/pause state tied to that one player.
            PodcastButtonContainer.BindingContext = App.PlayerViewModel;
            ImagePlay.BindingContext = App.PlayerViewModel;
            ImagePause.BindingContext = App.PlayerViewModel;
            LabelPlay.BindingContext = App.PlayerViewModel;
            LabelPause.BindingContext = App.PlayerViewModel;
            LoadingAnimation.BindingContext = App.PlayerViewModel;

            LoadStrings();

            // Image height is 60% of the main page width, so a width of 400 gives 240.
            image.HeightRequest = Application.Current.MainPage.Width * 0.6;
        }

        void PlayPauseTapped(object sender, EventArgs e)
        {
            var post = BindingContext as Post;

            // When offline, only posts already downloaded may play.
            if (App.IsConnected == false && Preferences.IsDownloaded(post.Hash) == false)
            {
                Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Close);
                return;
            }

            App.PlayerViewModel.SetPost(post);
            App.PlayerViewModel.PlayPauseCommand.Execute(null);

            // The parent may be bound to either of two list view models; the first match refreshes
            // and returns.
            var podcastContainerBindingContext = Parent.BindingContext as PodcastsViewModel;
            if (podcastContainerBindingContext != null)
            {
                podcastContainerBindingContext.RefreshPlayingCells();
                return;
            }

            var listPodcastsViewModelBindingContext = Parent.BindingContext as ListPodcastsViewModel;
            listPodcastsViewModelBindingContext.RefreshPlayingCells();
        }

        void LoadStrings()
        {
            NewLabel.Text = AppResources.New;
            LabelPlayPause.Text = AppResources.Listen;
            LabelPlay.Text = AppResources.Listen;
            LabelPause.Text = AppResources.Stop;
        }
    }
}
