// Stand-in for the PanCardView package (not served here): the cover-flow variant of CardsView.
namespace PanCardView
{
    public class CoverFlowView : CardsView
    {
    }
}
