/*
 * Shows one post for reading through a PostReaderViewModel, which gets the page and list when it
 * is built and the hash and slug each time the page appears. While the page is visible, it swaps
 * the shared TopBackgroundColor resource for FrameBackgroundColor and restores it on leaving. It
 * also keeps the image at a 0.6 height-to-width ratio and upper-cases its localized captions.
 */
using System;

using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile), Preserve(AllMembers = true)]
    public partial class PostReaderPage : ContentPage
    {
        public string Hash { get; set; }
        public Post PostSlug { get; set; }
        public MyList MyList { get; set; }

        public PostReaderViewModel PostReaderViewModel { get; set; }

        public PostReaderPage(string hash = null, MyList myList = null, Post postSlug = null)
        {
            InitializeComponent();

            Hash = hash;
            PostSlug = postSlug;
            MyList = myList;

            // The view model is given this page, and the page's own constructor arguments are kept
            // so they can be passed on again in OnAppearing.
            PostReaderViewModel = new PostReaderViewModel(this, myList);
            BindingContext = PostReaderViewModel;

            Image.InvalidateLayoutAfterLoaded = true;
            // Both events recompute the height, so the ratio holds after the image loads and after
            // any later resize.
            Image.Finish += CalculateImageHeight;
            Image.SizeChanged += CalculateImageHeight;

            LoadStrings();
        }

        public void AddToolbarItem(ToolbarItem item)
        {
            ToolbarItems.Add(item);
        }

        private void CalculateImageHeight(object sender, EventArgs e)
        {
            // For example, a width of 300 gives a height request of 180.
            Image.HeightRequest = Image.Width * 0.6;
        }

        public Color CurrentTopBackgroundColor { get; set; }

        protected override void OnAppearing()
        {
            PostReaderViewModel.OnAppearing(Hash, PostSlug);
            base.OnAppearing();
            // The current colour is saved so OnDisappearing can restore it. If the page disappears
            // without first appearing, it restores the default Color.
            CurrentTopBackgroundColor = (Color)Styles.Styles.GetResource("TopBackgroundColor");
            Xamarin.Forms.Application.Current.Resources["TopBackgroundColor"] = Styles.Styles.GetResource("FrameBackgroundColor");
        }

        protected override void OnDisappearing()
        {
            PostReaderViewModel.ShowPost();
            PostReaderViewModel.StopTimer();
            base.OnDisappearing();
            Xamarin.Forms.Application.Current.Resources["TopBackgroundColor"] = CurrentTopBackgroundColor;
        }

        private void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // On failure the busy flag is left unchanged, and the alert is raised from the app's
            // MainPage.
            if (e.Result == WebNavigationResult.Success)
            {
                ((PostReaderViewModel)BindingContext).IsBusy = false;
            }
            else
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.CantLoadTryAgain, AppResources.Close);
            }
        }

        private void LoadStrings()
        {
            // Captions come from AppResources in the current culture and are upper-cased at
            // runtime.
            PlayButton.Text = AppResources.Play.ToUpper();
            FavoriteLabel.Text = AppResources.Favorite.ToUpper();
            UnfavoriteLabel.Text = AppResources.Unfavorite.ToUpper();
            DownloadLabel.Text = AppResources.Download.ToUpper();
            RemoveFromDeviceLabel.Text = AppResources.RemoveFromDevice.ToUpper();
            AddLabel.Text = AppResources.Add.ToUpper();
            RemoveLabel.Text = AppResources.Remove.ToUpper();
        }
    }
}
