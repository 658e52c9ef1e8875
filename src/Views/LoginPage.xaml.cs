/*
 * Signs a user in with e-mail and password, then pulls the account's data before replacing the
 * app's root page. The click handler checks the input and the connection, then disables the
 * buttons while the sign-in and the three sync calls run in turn. A null token or any exception
 * counts as failure and ends in one alert. While the page shows, the status bar uses the login
 * theme, and the normal theme returns when the page leaves.
 */
using System;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.ViewModels;
using Microsoft.AppCenter.Crashes;
using QualiexAuth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    /// <summary>
    /// Sign-in by e-mail and password; the account's profile, preferences, lists and actions are
    /// then pulled from the API.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            Title = AppResources.ButtonLoginText;
            EmailEntry.Placeholder = AppResources.LabelEmail;
            PasswordEntry.Placeholder = AppResources.LabelPassword;
            LoginButton.Text = AppResources.ButtonLoginText;
            SignUpButton.Text = AppResources.ButtonSignUpText;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Styles.Styles.SetLoginStatusBarTheme();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Styles.Styles.SetStatusBarTheme();
        }

        async void SignUpButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SignUpPage());
        }

        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            // Only the e-mail is trimmed; the password is sent as typed. Either one being blank or
            // whitespace only stops here.
            var email = EmailEntry.Text?.Trim();
            var password = PasswordEntry.Text;

            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            {
                await DisplayAlert(AppResources.AppName, AppResources.RequiredField, AppResources.Ok);
                return;
            }

            if (!App.IsConnected)
            {
                await DisplayAlert(AppResources.AppName, AppResources.NoConection, AppResources.Ok);
                return;
            }

            SetBusy(true);
            // This becomes true only after all three syncs complete. The identity is stored before
            // them, so it stays stored even when a later sync throws.
            bool signedIn = false;
            try
            {
                var token = await new AuthClient(App.CompanyIdentifier, App.ClientId, App.RedirectUrl, App.EnvironmentType)
                    .SignInAsync(email, password);

                if (token != null)
                {
                    SignUpViewModel.StoreIdentity(token);

                    // One connection a call: GetMyLists closes the one it is given.
                    await new ApiSyncService(null).GetPreferences(token.UserIdentifier);
                    using (var conn = App.GetConnection())
                        await new ApiSyncService(conn).GetMyLists();
                    using (var conn = App.GetConnection())
                        await new ApiSyncService(conn).GetTelemetry();
                    signedIn = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is reported to App Center and then shown as the general failure
                // alert.
                Crashes.TrackError(ex);
            }
            // Runs on both paths, so the buttons are enabled again before any alert.
            SetBusy(false);

            if (!signedIn)
            {
                await DisplayAlert(AppResources.AppName, AppResources.CantLoadTryAgain, AppResources.Ok);
                return;
            }

            // Replacing the root drops the sign-in screens, so Back cannot return to them.
            Application.Current.MainPage = new VENavigationPage(new MainPage(null));
        }

        /// <summary>
        /// Disables both buttons during the request, so a second tap cannot start another sign-in.
        /// </summary>
        void SetBusy(bool busy)
        {
            Activity.IsRunning = busy;
            LoginButton.IsEnabled = !busy;
            SignUpButton.IsEnabled = !busy;
        }
    }
}
