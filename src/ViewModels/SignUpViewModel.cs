/*
 * Holds the sign-up screen state on top of BaseSignUpViewModel: a flag for each field error, a
 * password strength meter, and the steps taken once a token is available. Validade checks name,
 * email, password and confirmation, and returns whether the form can be submitted.
 * CheckPasswordStrength grades the password into five levels, each with a bar value, a colour and
 * a message. SaveCredentials stores the token through StoreIdentity, saves user data via
 * ApiSyncService and replaces the main page with the app's navigation root.
 */
using QualiexAuth;
using QualiexAuth.ViewModels;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Views;


namespace LandeVel.ViewModels
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class SignUpViewModel : BaseSignUpViewModel
    {
        /// <summary>
        /// All settings go to the base class unchanged; this constructor only sets the screen
        /// title.
        /// </summary>
        public SignUpViewModel(string companyIdentifier, int appGroupId, string clientId, QualiexAuth.EEnvironmentType environmentType, int expiresIn = 15552000)
            : base(companyIdentifier, appGroupId, clientId, environmentType, expiresIn)
        {
            Title = AppResources.ButtonSignUpText;
        }

        private string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _emptyName;
        public bool EmptyName
        {
            get { return _emptyName; }
            set { SetProperty(ref _emptyName, value); }
        }


        private bool _emptyEmail;
        public bool EmptyEmail
        {
            get { return _emptyEmail; }
            set { SetProperty(ref _emptyEmail, value); }
        }

        private bool _invalidConfirmPassword;
        public bool InvalidConfirmPassword
        {
            get { return _invalidConfirmPassword; }
            set { SetProperty(ref _invalidConfirmPassword, value); }
        }

        private string _passwordStrengthMessage = string.Empty;
        public string PasswordStrengthMessage
        {
            get { return _passwordStrengthMessage; }
            set { SetProperty(ref _passwordStrengthMessage, value); }
        }

        private string _confirmPasswordMessage = string.Empty;
        public string ConfirmPasswordMessage
        {
            get { return _confirmPasswordMessage; }
            set { SetProperty(ref _confirmPasswordMessage, value); }
        }

        private float _passwordStrength;
        public float PasswordStrength
        {
            get { return _passwordStrength; }
            set { SetProperty(ref _passwordStrength, value); }
        }

        /// <summary>
        /// The meter starts red, the same colour as the empty-password state.
        /// </summary>
        private string _passwordStrengthColor = "#ff0000";
        public string PasswordStrengthColor
        {
            get { return _passwordStrengthColor; }
            set { SetProperty(ref _passwordStrengthColor, value); }
        }

        /// <summary>
        /// Each flag is set separately, so the view can mark every bad field at once instead of
        /// stopping at the first. A blank password only resets the meter to 0, red, with the
        /// RequiredField message; it has no flag of its own but still makes the result false.
        /// </summary>
        public override bool Validade()
        {
            EmptyName = string.IsNullOrWhiteSpace(Name);
            EmptyEmail = string.IsNullOrWhiteSpace(Email);

            if (string.IsNullOrWhiteSpace(Password))
            {
                PasswordStrength = 0;
                PasswordStrengthColor = "#ff0000";
                PasswordStrengthMessage = AppResources.RequiredField;
            }

            // The confirmation is checked for blank first, then for a mismatch.
            // ConfirmPasswordMessage is left unchanged when the two match.
            if (string.IsNullOrWhiteSpace(ConfirmPassword))
            {
                InvalidConfirmPassword = true;
                ConfirmPasswordMessage = AppResources.RequiredField;
            }
            else if (ConfirmPassword != Password)
            {
                InvalidConfirmPassword = true;
                ConfirmPasswordMessage = AppResources.ConfirmPasswordNotMatch;
            }
            else
            {
                InvalidConfirmPassword = false;
            }

            // Password strength is not part of this result: any non-blank password with a matching
            // confirmation passes.
            return (!EmptyName && !EmptyEmail && !InvalidConfirmPassword && !string.IsNullOrWhiteSpace(Password));
        }

        /// <summary>
        /// Length limits come first: 6 to 15 characters inclusive. Outside that range the meter
        /// reads 0 in red with a min or max message, and no pattern is tested.
        /// </summary>
        public void CheckPasswordStrength()
        {
            if (string.IsNullOrWhiteSpace(Password))
            {
                PasswordStrength = 0;
                PasswordStrengthColor = "#ff0000";
                PasswordStrengthMessage = AppResources.RequiredField;
            }
            else if (Password.Length < 6)
            {
                PasswordStrength = 0;
                PasswordStrengthColor = "#ff0000";
                PasswordStrengthMessage = AppResources.PasswordMinChar;
            }
            else if (Password.Length > 15)
            {
                PasswordStrength = 0;
                PasswordStrengthColor = "#ff0000";
                PasswordStrengthMessage = AppResources.PasswordMaxChar;
            }
            else
            {
                // Each pattern is anchored at the start and uses only lookaheads, so it checks
                // which character classes appear anywhere. The special set is ! @ # $ % ^ & *.
                // regV needs all four classes and at least 15 characters, which under the 15 cap
                // means exactly 15. regS needs all four classes and at least 10 characters. regA
                // needs any three classes, and regW any two.
                Regex regV = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[!@#\$%\^&\*])(?=.{15,})");
                Regex regS = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[!@#\$%\^&\*])(?=.{10,})");
                Regex regA = new Regex(@"^(((?=.*[a-z])(?=.*[A-Z])(?=.*[0-9]))|((?=.*[a-z])(?=.*[A-Z])(?=.*[!@#\$%\^&\*]))|((?=.*[a-z])(?=.*[0-9])(?=.*[!@#\$%\^&\*]))|((?=.*[A-Z])(?=.*[0-9])(?=.*[!@#\$%\^&\*])))");
                Regex regW = new Regex(@"^(((?=.*[a-z])(?=.*[A-Z]))|((?=.*[a-z])(?=.*[0-9]))|((?=.*[a-z])(?=.*[!@#\$%\^&\*]))|((?=.*[A-Z])(?=.*[0-9]))|((?=.*[A-Z])(?=.*[!@#\$%\^&\*]))|((?=.*[0-9])(?=.*[!@#\$%\^&\*])))");

                // Patterns are tried from strongest down, and the first match wins. Examples:
                // "abcdef" has one class and scores VeryWeak 0.2; "abcdef12" scores Weak 0.4;
                // "Abcdef12" scores Acceptable 0.6; "Abcdef12!x" (10 characters, four classes)
                // scores Strong 0.8.
                if (regV.Match(Password).Success)
                {
                    PasswordStrengthMessage = AppResources.VeryStrong;
                    PasswordStrength = 1.0F;
                    PasswordStrengthColor = "#008000";
                }
                else if (regS.Match(Password).Success)
                {
                    PasswordStrengthMessage = AppResources.Strong;
                    PasswordStrength = 0.8F;
                    PasswordStrengthColor = "#008000";
                }
                else if (regA.Match(Password).Success)
                {
                    PasswordStrength = 0.6F;
                    PasswordStrengthColor = "#ff8000";
                    PasswordStrengthMessage = AppResources.Acceptable;
                }
                else if (regW.Match(Password).Success)
                {
                    PasswordStrengthMessage = AppResources.Weak;
                    PasswordStrength = 0.4F;
                    PasswordStrengthColor = "#ff0000";
                }
                else
                {
                    PasswordStrengthMessage = AppResources.VeryWeak;
                    PasswordStrength = 0.2F;
                    PasswordStrengthColor = "#ff0000";
                }
            }
        }
        public override async Task ShowMessage(String message)
        {
            // Shows the alert with no title and a single Ok button.
            await Application.Current.MainPage.DisplayAlert(null, message, "Ok");
        }

        public override void SaveCredentials(Token token)
        {
            // With a null token nothing is stored and the current page stays.
            if (null == token)
                return;

            StoreIdentity(token);

            var apiSync = new ApiSyncService(App.GetConnection());
            apiSync.SaveUserData();

            // Setting MainPage replaces the whole navigation root, so back navigation cannot
            // return to sign-up.
            Application.Current.MainPage = new VENavigationPage(new MainPage(null));
        }

        /// <summary>
        /// Stores the signed-in identity for the auth client and the app's user; sign-in uses it too.
        /// </summary>
        public static void StoreIdentity(Token token)
        {
            // The identity is written to two stores: the auth library's Settings and the app's
            // User.
            QualiexAuth.Settings.AccessToken = token.AccessToken;
            QualiexAuth.Settings.IdToken = token.IdToken;
            QualiexAuth.Settings.UserIdentifier = token.UserIdentifier;
            QualiexAuth.Settings.Email = token.UserEmail;
            QualiexAuth.Settings.Name = token.UserName;

            User.IdentIdentifier = token.UserIdentifier;
            User.Name = token.UserName;
            User.IdentEmail = token.UserEmail;
        }
    }
}
