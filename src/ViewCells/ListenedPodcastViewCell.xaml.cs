/*
 * Shows a listened podcast post in a list cell with play/pause controls. The constructor binds
 * those controls to the shared App.PlayerViewModel, fills localized labels and sizes the image
 * from the main page width. A tap checks connectivity, hands the cell's post to the player,
 * toggles playback, then has the parent view model refresh its playing cells.
 */
using System;
using LandeVel.ViewModels;
using LandeVel.Models;
using MonkeyTools;
using LandeVel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListenedPodcastViewCell : ViewCell
    {
        public bool IsPlaying { get; set; }
        
        public ListenedPodcastViewCell()
        {
            InitializeComponent();
            // The controls track the app-wide player state, while the cell's own BindingContext
            // stays the post.
            PodcastButtonContainer.BindingContext = App.PlayerViewModel;
            ImagePlay.BindingContext = App.PlayerViewModel;
            ImagePause.BindingContext = App.PlayerViewModel;
            LabelPlay.BindingContext = App.PlayerViewModel;
            LabelPause.BindingContext = App.PlayerViewModel;
            LoadingAnimation.BindingContext = App.PlayerViewModel;
            LoadStrings();
            // For example, a main page 400 wide gives an image height of 240.
            image.HeightRequest = Application.Current.MainPage.Width * 0.6;
        }

        void PlayPauseTapped(object sender, EventArgs e)
        {
            var post = BindingContext as Models.Post;
            // Offline playback is allowed only for posts marked downloaded by hash.
            if (!App.IsConnected && !Models.Preferences.IsDownloaded(post.Hash))
            {
                Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Close);
                return;
            }
            
            // The post is set before toggling so the command acts on this cell's post.
            App.PlayerViewModel.SetPost(post);
            App.PlayerViewModel.PlayPauseCommand.Execute(null);
            // The parent's view model is tried as PodcastsViewModel first, otherwise as
            // ListPodcastsViewModel.
            PodcastsViewModel podcastsViewModel = Parent.BindingContext as PodcastsViewModel;
            if (podcastsViewModel != null)
            podcastsViewModel.RefreshPlayingCells();
            else (Parent.BindingContext as ListPodcastsViewModel).RefreshPlayingCells();
        }

        void LoadStrings ()
        {
            NewLabel.Text = AppResources.New;
            LabelPlayPause.Text = AppResources.Listen;
            LabelPlay.Text = AppResources.Listen;
            LabelPause.Text = AppResources.Stop;
        }
    }
}
