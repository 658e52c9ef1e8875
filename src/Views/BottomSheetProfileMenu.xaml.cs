/*
 * Shows a popup profile menu with two localized entries, edit and exit. Tapping an entry closes
 * the popup first, then either opens the profile editor or, for a logged-in user who confirms a
 * dialog, logs out through the view model passed to the constructor.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using LandeVel.Resources;
using LandeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class BottomSheetProfileMenu : PopupPage
    {
        public List<string> Items { get; set; }
        public int Heigth { get; set; }
        public ProfileViewModel ProfileViewModel { get; set; }

        public BottomSheetProfileMenu(ProfileViewModel viewModel)
        {
            InitializeComponent();

            ProfileViewModel = viewModel;

            Items = new List<string>
            {
                AppResources.Edit,
                AppResources.Exit
            };

            // Each entry takes 55 units, so the two entries give 110.
            Heigth = Items.Count * 55;

            lbl_title.Text = AppResources.Profile;

            // Binding against the page itself lets the markup read Items and Heigth.
            BindingContext = this;
        }

        protected virtual System.Threading.Tasks.Task OnAppearingAnimationEnd()
        {
            return Content.FadeTo(0.5, 250);
        }

        protected virtual System.Threading.Tasks.Task OnDisappearingAnimationBegin()
        {
            return Content.FadeTo(1, 250);
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedItem = e.Item as string;
            // Clearing the selection lets the same entry be tapped again.
            ListView.SelectedItem = null;
            await PopupNavigation.Instance.PopAsync(true);

            // Entries are matched by their localized text, and Edit skips the login check.
            if (selectedItem.Equals(AppResources.Edit))
            {
                Application.Current.MainPage.Navigation.PushAsync(new EditProfile());
            }
            else if (await ProfileViewModel.IsLogged())
            {
                if (selectedItem.Equals(AppResources.Exit))
                {
                    // Logout runs only when the user picks Yes.
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.Attention, AppResources.ConfirmLogout, AppResources.Yes, AppResources.No))
                    {
                        ProfileViewModel.LogoutUser();
                    }
                }
            }
        }
    }
}
