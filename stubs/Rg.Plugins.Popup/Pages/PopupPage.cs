// Stand-in for the Rg.Plugins.Popup package (not served here): a page shown over the current one.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A ContentPage that PopupNavigation shows above the app's pages.
    /// </summary>
    public class PopupPage : ContentPage
    {
        /// <summary>How the page comes in and goes out; held only, nothing is animated here.</summary>
        public ScaleAnimation Animation { get; set; }
    }
}
