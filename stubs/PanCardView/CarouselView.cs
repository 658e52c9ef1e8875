// Stand-in for the PanCardView package (not served here): the carousel variant of CardsView.
namespace PanCardView
{
    public class CarouselView : CardsView
    {
    }
}
