/*
 * Shows a post in the player using the single PlayerViewModel held by App as its binding context.
 * The page uses the player status bar theme while open and restores the normal theme when it
 * disappears. It keeps the image's height at 0.6 of its width.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using LandeVel.ViewModels;
using LandeVel.Models;
using LandeVel.Styles;

namespace LandeVel.Views
{
#pragma warning disable 612, 618
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
#pragma warning restore 612, 618
    public partial class PlayerPage : ContentPage
    {
        PlayerViewModel viewModel;

        /// <summary>
        /// myList is optional and is passed unchanged to SetPagePost.
        /// </summary>
        public PlayerPage(Post post, MyList myList = null)
        {
            Styles.Styles.SetPlayerStatusBarTheme();
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            
            viewModel = App.PlayerViewModel;
            BindingContext = viewModel;
            viewModel.SetPagePost(this, post, myList);

            Image.InvalidateLayoutAfterLoaded = true;
            // Both events recompute the height, so the ratio holds after loading and after
            // resizing; a width of 300 gives a height of 180.
            Image.Finish += CalculateImageHeight;
            Image.SizeChanged += CalculateImageHeight;
        }
        private async void ClickedBackButton(object sender, EventArgs e)
        {
            // Restores the navigation bar that the constructor hid.
            NavigationPage.SetHasNavigationBar(this, true);
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }
        private void CalculateImageHeight(object sender, EventArgs e)
        {
            Image.HeightRequest = Image.Width * 0.6;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Styles.Styles.SetStatusBarTheme();
        }
        internal async Task AnimateBackwardButton()
        {
            // The Rotation reset runs back on the UI thread.
            await backwardBtn.RotateTo(-360, 250);
            backwardBtn.Rotation = 0;
        }
        internal async Task AnimateForwardButton()
        {
            await forwardBtn.RotateTo(360, 250);
            // Resetting to 0 lets the next RotateTo(360) animate a full turn again.
            forwardBtn.Rotation = 0;
        }
        /// <summary>
        /// The slider value is in seconds; 90 becomes TimeSpan 00:01:30 before formatting.
        /// </summary>
        void Handle_SlideDrag(object sender, ValueChangedEventArgs args) =>
            viewModel.CurrentTime = viewModel.TimeSpanToString(TimeSpan.FromSeconds(args.NewValue));
    }
}
