/*
 * A list cell that keeps its image at 0.6 times its width, recalculated when loading finishes and
 * on each size change, and that opens a tapped highlight's link after a short fade.
 */
namespace LandeVel.ViewCells
{
    using System;
    using FFImageLoading.Forms;
    using LandeVel.Helpers;
    using LandeVel.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselPostViewCell : ViewCell
    {
        public CarouselPostViewCell()
        {
            this.InitializeComponent();
            this.Image.InvalidateLayoutAfterLoaded = true;
            this.Image.Finish += this.CalculateImageHeight;
            this.Image.SizeChanged += this.CalculateImageHeight;
        }

        private void CalculateImageHeight(object sender, EventArgs e)
        {
            // For example, a width of 300 gives a height request of 180.
            this.Image.HeightRequest = this.Image.Width * 0.6;
        }

        private async void HandleTappedCarouselPost(object sender, EventArgs e)
        {
            Frame frame = (Frame)sender;
            Highlight highlight = (Highlight)frame.BindingContext;

            // A highlight without a link ignores the tap, with no fade.
            if (highlight.Link != null)
            {
                await frame.FadeTo(0.3, 50);
                await frame.FadeTo(1, 50);
                Util.OpenUrl(highlight.Link);
            }
        }
    }
}
