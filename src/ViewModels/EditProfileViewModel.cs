/*
 * Backs the profile editor's photo and linked accounts. Picking a photo turns it into base64 text,
 * kept for the page's save, and into the ImageSource the page shows. Linking Google or LinkedIn
 * signs in through AuthClient with the user's IdentEmail, writes the returned identity into the
 * shared User state, raises the matching flag and sends the profile to the API over a fresh
 * database connection.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using Microsoft.AppCenter.Crashes;
using QualiexAuth;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeVel.ViewModels
{
    /// <summary>
    /// Photo and account links of the profile editor; the text fields live in EditProfile itself.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class EditProfileViewModel : BaseViewModel
    {
        private ImageSource _imgSource;
        public ImageSource ImgSource
        {
            get => _imgSource;
            set => SetProperty(ref _imgSource, value);
        }

        /// <summary>
        /// The photo as base64, written to User.ImageProfile when the page saves.
        /// </summary>
        public string ImageBase64 { get; set; }

        private bool _hasGoogleLogin;
        public bool HasGoogleLogin
        {
            get => _hasGoogleLogin;
            set => SetProperty(ref _hasGoogleLogin, value);
        }

        private bool _hasLinkedinLogin;
        public bool HasLinkedinLogin
        {
            get => _hasLinkedinLogin;
            set => SetProperty(ref _hasLinkedinLogin, value);
        }

        public Command SwichPhotoCommand { get; }
        public Command GoogleSignInCommand { get; }
        public Command LinkedinSignInCommand { get; }

        public EditProfileViewModel()
        {
            Title = AppResources.Edit;
            // Start from what User already holds; an empty or whitespace identifier counts as not
            // linked.
            HasGoogleLogin = !string.IsNullOrWhiteSpace(User.GoogleIdentifier);
            HasLinkedinLogin = !string.IsNullOrWhiteSpace(User.LinkedinIdentifier);

            SwichPhotoCommand = new Command(ExecuteSwichPhotoCommand);
            GoogleSignInCommand = new Command(ExecuteGoogleSignInCommand);
            LinkedinSignInCommand = new Command(ExecuteLinkedinSignInCommand);
        }

        async void ExecuteSwichPhotoCommand()
        {
            var file = await MediaPicker.PickPhotoAsync();
            // Null when the user cancels the picker.
            if (file == null)
                return;

            // The picked stream is copied into memory because Convert.ToBase64String needs the
            // whole byte array; the photo is kept at full size.
            using (var stream = await file.OpenReadAsync())
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                ImageBase64 = Convert.ToBase64String(memory.ToArray());
            }
            // ImageBase64 is never a web address, so Util decodes it into a stream source; an
            // empty file gives empty text and a null image.
            ImgSource = Util.ConvertBase64ToImageSource(ImageBase64);
        }

        async void ExecuteGoogleSignInCommand()
        {
            var token = await SignInWithProvider("Google");
            if (token == null)
                return;

            // The identity goes into the shared User state before SaveUserData runs.
            User.GoogleIdentifier = token.UserIdentifier;
            User.GoogleEmail = token.UserEmail;
            // Only the Google path also keeps the IdToken.
            User.GoogleIdToken = token.IdToken;
            HasGoogleLogin = true;
            await SaveUserData();
        }

        async void ExecuteLinkedinSignInCommand()
        {
            var token = await SignInWithProvider("Linkedin");
            if (token == null)
                return;

            User.LinkedinIdentifier = token.UserIdentifier;
            User.LinkedinEmail = token.UserEmail;
            HasLinkedinLogin = true;
            await SaveUserData();
        }

        /// <summary>
        /// The provider's identity for the user's e-mail; null, after telling the user, when it
        /// fails.
        /// </summary>
        async Task<Token> SignInWithProvider(string provider)
        {
            Token token = null;
            IsBusy = true;
            try
            {
                // A new AuthClient is built for each sign-in from App's settings.
                token = await new AuthClient(App.CompanyIdentifier, App.ClientId, App.RedirectUrl, App.EnvironmentType)
                    .SignInWithProviderAsync(provider, User.IdentEmail);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // IsBusy is cleared after the catch, so a failed sign-in also ends the busy state.
            IsBusy = false;

            // An exception leaves token null, so a failure and a null answer both show the same
            // alert.
            if (token == null)
                await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.CantLoadTryAgain, AppResources.Ok);
            return token;
        }

        async Task SaveUserData()
        {
            // The connection lives only for this save and is disposed once the awaited call
            // finishes.
            using (var conn = App.GetConnection())
                await new ApiSyncService(conn).SaveUserData();
        }
    }
}
