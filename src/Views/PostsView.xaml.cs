/*
 * Code-behind for a view with a post carousel and three resource-driven labels. Carousel pan start
 * and end events turn swiping of the main page's feed off and back on. Tapping a carousel item
 * briefly dims its frame, then pushes a reader page for the bound post.
 */
using System;
using LandeVel.Models;
using LandeVel.Resources;
using Xamarin.Forms;

namespace LandeVel.Views
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class PostsView : ContentView
    {
        public PostsView()
        {
            InitializeComponent();

            // Pans report a start and an end status, which the handler pairs into disable and
            // enable calls.
            carouselView.UserInteracted += HandleCarouselView_UserInteracted;

            LoadStrings();
        }

        void HandleCarouselView_UserInteracted(PanCardView.CardsView view, PanCardView.EventArgs.UserInteractedEventArgs args)
        {
            // Only Started and Ended are acted on; any other status leaves feed swiping as it is.
            switch (args.Status)
            {
                case PanCardView.Enums.UserInteractionStatus.Started:
                    MainPage.Current.DisableSwipeFeedPage();
                    break;
                case PanCardView.Enums.UserInteractionStatus.Ended:
                    MainPage.Current.EnableSwipeFeedPage();
                    break;
            }
        }

        async void HandleTappedCarouselPost(System.Object sender, System.EventArgs e)
        {
            Frame sectionView = (Frame)sender;

            // Two 50 ms fades dim the frame to 30% and restore it, about 100 ms of tap feedback
            // before navigating.
            await sectionView.FadeTo(0.30, 50);
            await sectionView.FadeTo(1, 50);

            // The sender must be a Frame whose BindingContext is a Highlight, otherwise these
            // casts throw.
            Highlight highlightPost = (Highlight)sectionView.BindingContext;
            Post post = highlightPost.Post;

            await Application.Current.MainPage.Navigation.PushAsync(new PostReaderPage(post.Hash));
        }

        void LoadStrings()
        {
            HighlightsLabel.Text = AppResources.Highlights;
            MoreRecentsLabel.Text = AppResources.MostRecents;
            EmptyListPosts.Text = AppResources.EmptyListPosts;
        }

    }
}
