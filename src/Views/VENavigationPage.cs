using Xamarin.Forms;

namespace LandeVel.Views
{
    /// <summary>
    /// The app's navigation page; its bar follows the theme's dynamic colours.
    /// </summary>
    public class VENavigationPage : NavigationPage
    {
        public VENavigationPage(Page root) : base(root)
        {
            SetDynamicResource(BarBackgroundColorProperty, "TopBackgroundColor");
            SetDynamicResource(BarTextColorProperty, "ToolBarTextColor");
        }
    }
}
