// Stand-in for the PanCardView package (not served here): the row of page indicators under the cards.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    /// <summary>Holds the indicator styles the XAML sets; it draws nothing here.</summary>
    public class IndicatorsControl : ContentView
    {
        public Style SelectedIndicatorStyle { get; set; }
        public Style UnselectedIndicatorStyle { get; set; }
    }
}
