/*
 * Builds the welcome screen with no navigation bar, a new view model as its binding context, and
 * localized back and next labels.
 */
using PanCardView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LocalResources = LandeVel.Resources;

using LandeVel.ViewModels;
using LandeVel.Styles;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        public WelcomePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = new WelcomeViewModel();

            backButton.Text = LocalResources.AppResources.Back;
            nextButton.Text = LocalResources.AppResources.Next;
        }
        protected override void OnAppearing()
        {
            // This runs on every appearance, so the login status bar theme is reapplied whenever
            // the page is shown again.
            Styles.Styles.SetLoginStatusBarTheme();
            base.OnAppearing();
        }
    }
}
