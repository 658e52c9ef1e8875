/*
 * Backs the profile screen: it shows whether a user is signed in and handles the login and
 * profile-options actions. On Android the options open a bottom-sheet popup that receives this
 * view model. Other platforms get an action sheet with edit and exit. Exit first calls IsLogged,
 * then asks for confirmation before LogoutUser clears the user, preferences and saved list and
 * rebuilds the main page.
 */
#region

using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Views;
using Application = Xamarin.Forms.Application;
using LandeVel.Models;
using Preferences = LandeVel.Models.Preferences;
using Rg.Plugins.Popup.Services;

#endregion

namespace LandeVel.ViewModels
{
    [Preserve(AllMembers = true)]
    public class ProfileViewModel : BaseViewModel
    {
        private bool _isConnected = false;
        private bool _notConnected = false;

        public Command LoginCommand { get; set; }
        public Command OptionsCommand { get; set; }

        /// <summary>
        /// Always the inverse of NotConnected after LoadUserData, so the view can bind to either
        /// state directly.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        public bool NotConnected
        {
            get => _notConnected;
            set => SetProperty(ref _notConnected, value);
        }

        public ProfileViewModel()
        {
            LoginCommand = new Command(LoginClickCommand);
            OptionsCommand = new Command(OptionsClickComand);
            LoadUserData();
        }

        /// <summary>
        /// NotConnected becomes true when it was already true or when User.Name is empty or
        /// whitespace; since it starts false, at construction it depends only on the name.
        /// </summary>
        void LoadUserData()
        {
            NotConnected = NotConnected || string.IsNullOrWhiteSpace(User.Name);
            IsConnected = !NotConnected;
        }

        async void OptionsClickComand(object obj)
        {
            // Android gets a bottom-sheet popup that receives this view model to act on; other
            // platforms use the native action sheet.
            if (Device.RuntimePlatform == Device.Android)
            {
               await PopupNavigation.Instance.PushAsync(new BottomSheetProfileMenu(this));
            }
            else
            {
                string action = await Application.Current.MainPage.DisplayActionSheet(AppResources.Profile, AppResources.Close, null, AppResources.Edit, AppResources.Exit);
                // Null, or Close, means the action sheet was dismissed without picking an option.
                if (action == null || action.Equals(AppResources.Close))
                {
                    return;
                }
                else if (action.Equals(AppResources.Edit))
                {
                    Application.Current.MainPage.Navigation.PushAsync(new EditProfile());
                    return;
                }
                else
                {
                    // Edit is handled before this check, so only Exit requires a signed-in user;
                    // when IsLogged returns false, the user has already been offered the login
                    // page.
                    if (!await IsLogged())
                    {
                        return;
                    }
                    else if (action.Equals(AppResources.Exit))
                    {
                        bool confirmation = await Application.Current.MainPage.DisplayAlert(AppResources.Attention, AppResources.ConfirmLogout, AppResources.Yes, AppResources.No);
                        if (confirmation)
                        {
                            LogoutUser();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signs the user out, resets preferences and deletes every MyList entry in the local
        /// database, then replaces MainPage with a new navigation page so the old page stack is
        /// dropped.
        /// </summary>
        public void LogoutUser()
        {
            User.Logout();

            Preferences.ResetPreferences();

            using (var conn = App.GetConnection())
            {
                MyListService service = new MyListService(conn);
                service.DeleteAll();
            }

            Application.Current.MainPage = new VENavigationPage(new MainPage(null));
            Application.Current.MainPage.ForceLayout();
        }

        void LoginClickCommand(object obj)
        {
            Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
        }

        public void SavePreferences()
        {
            // The using declaration disposes the connection when the method returns.
            using var conn = App.GetConnection();
            var service = new ApiSyncService(conn);
            service.SaveUserData();
        }

        /// <summary>
        /// Returns true when User has a non-empty identifier. Otherwise it offers the login page
        /// and returns false whether or not the user chose to log in, so the caller stops its
        /// action either way.
        /// </summary>
        public async Task<bool> IsLogged()
        {
            if (string.IsNullOrEmpty(User.GetUserIdentifier()))
            {
                var value = await Application.Current.MainPage.DisplayAlert(AppResources.Attention, AppResources.NotConnectedLoginPopup, 
                    AppResources.ButtonLoginText, 
                    AppResources.Cancel);
                if (value)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                }
                return false;
            }
            return true;
        }
    }
}
