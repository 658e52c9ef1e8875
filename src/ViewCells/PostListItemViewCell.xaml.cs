/*
 * A Xamarin.Forms list cell built from compiled XAML that fills its label from localized resources
 * whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LandeVel.Resources;

namespace LandeVel.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostListItemViewCell : ViewCell
    {
        public PostListItemViewCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // LblNew exists only after InitializeComponent runs, and setting it here rereads the
            // resource text each time the cell is shown.
            LblNew.Text = AppResources.News;
        }
    }
}
