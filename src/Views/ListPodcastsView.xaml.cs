using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    /// <summary>
    /// The podcasts tab of a list or a search; its binding context is a ListPodcastsViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListPodcastsView : ContentView
    {
        public ListPodcastsView()
        {
            InitializeComponent();
        }
    }
}
