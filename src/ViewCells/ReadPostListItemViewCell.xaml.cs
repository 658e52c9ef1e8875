/*
 * List cell that loads its compiled XAML layout and fills one label with localized text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;
using LandeVel.Resources;

namespace LandeVel.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadPostListItemViewCell : ViewCell
    {
        public ReadPostListItemViewCell()
        {
            InitializeComponent();
            // Needs InitializeComponent first, which creates LblNew.
            LblNew.Text = AppResources.News;
        }
    }
}
