/*
 * Shows a sign-up screen. The constructor switches the status bar to its light theme, saves the
 * app-wide TopBackgroundColor before setting it to white, fills the labels from localized
 * resources, binds a SignUpViewModel and rechecks password strength on every edit. OnDisappearing
 * puts back the status bar theme and the saved color.
 */
using LandeVel.ViewModels;
using LandeVel.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QualiexAuth;

namespace LandeVel.Views
{
    public partial class SignUpPage : ContentPage
    {
        public SignUpPage ()
        {
            Styles.Styles.SetLightStatusBarTheme();

            currentTopBackgroundColor = (Color)Styles.Styles.GetResource("TopBackgroundColor");
            Application.Current.Resources["TopBackgroundColor"] = Color.White;

            InitializeComponent();

            // The label controls exist only after InitializeComponent has run.
            lblName.Text = LandeVel.Resources.AppResources.LabelName;
            lblEmail.Text = LandeVel.Resources.AppResources.LabelEmail;
            lblPassword.Text = LandeVel.Resources.AppResources.LabelPassword;
            lblConfirmPassword.Text = LandeVel.Resources.AppResources.LabelConfirmPassword;
            lblNameRequired.Text = LandeVel.Resources.AppResources.RequiredField;
            lblEmailRequired.Text = LandeVel.Resources.AppResources.RequiredField;
            tbiSignUp.Text = LandeVel.Resources.AppResources.Save;

            BindingContext = new SignUpViewModel("YOUR_CLIENT_ID", 5, "YOUR_APP_ID", EEnvironmentType.Prod, 15552000);

            // The cast expects BindingContext to still be a SignUpViewModel.
            txtPassword.TextChanged += (s, e) => {
                (BindingContext as SignUpViewModel).CheckPasswordStrength();
            };
        }

        public Color currentTopBackgroundColor { get; set; }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Styles.Styles.SetStatusBarTheme();
            Application.Current.Resources["TopBackgroundColor"] = currentTopBackgroundColor;
        }
    }
}
