using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    /// <summary>
    /// The articles tab of a list or a search; its binding context is a ListArticlesViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListArticlesView : ContentView
    {
        public ListArticlesView()
        {
            InitializeComponent();
        }
    }
}
