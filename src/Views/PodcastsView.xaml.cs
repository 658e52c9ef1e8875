/*
 * Code-behind for a ContentView whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PodcastsView : ContentView
    {
        public PodcastsView()
        {
            // Creates the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
