// Stand-in for the PanCardView package (not served here): one page indicator (the styles target Frame).
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorItemView : Frame
    {
    }
}
