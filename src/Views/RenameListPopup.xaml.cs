/*
 * A popup that lets the user rename a list. The constructor attaches the text-change handler
 * before it fills the entry with the current name, so the Rename button's enabled state follows
 * that name from the start. Clicking Rename opens a database connection and asks MyListService to
 * rename the list. On success it shows a short notice, closes the popup and updates the owning
 * page's title. On failure it shows an alert.
 */
using System;
using LandeVel.ViewModels;
using LandeVel.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MonkeyTools.Helpers;
using SQLite;
using LandeVel.Models;
using Rg.Plugins.Popup.Services;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenameListPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public MyList MyList { get; set; }
        public MyListPostsViewModel ViewModel { get; set; }

        public RenameListPopup(MyList myList, MyListPostsViewModel viewModel)
        {
            MyList = myList;
            ViewModel = viewModel;
            InitializeComponent();
            // The handler is attached before Text is set below, so filling in the current name
            // runs it and sets the button's state.
            ListNameEntry.TextChanged += ListNameEntry_TextChanged;
            ListNameEntry.Text = myList.Name;
            LoadStrings();
        }

        private void ListNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty or whitespace-only name disables the button. For example, "  " disables it
            // and "Groceries" enables it.
            RenameButton.IsEnabled = !string.IsNullOrWhiteSpace(e.NewTextValue);
        }

        private async void RenameButton_Clicked(object sender, EventArgs e)
        {
            string newName = ListNameEntry.Text;
            // The await sits inside the using block, so the connection is disposed only after the
            // rename has finished.
            using (SQLiteConnection conn = App.GetConnection())
            {
                var service = new MyListService(conn);
                var result = await service.Rename(MyList, newName);
                if (result)
                {
                    Message.ShortAlert(LandeVel.Resources.AppResources.ListRenamed);
                    await PopupNavigation.Instance.PopAsync();
                    // This uses newName, which was read before the await, so it does not depend on
                    // the entry's text after the popup has closed.
                    ViewModel.ThisPage.RefreshTitle(newName);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(LandeVel.Resources.AppResources.AppName, LandeVel.Resources.AppResources.FailRenameList, LandeVel.Resources.AppResources.Close);
                }
            }
        }

        private async void Close_Popup(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private void LoadStrings()
        {
            RenameListTitleLabel.Text = LandeVel.Resources.AppResources.RenameListTitle;
            RenameListDescriptionLabel.Text = LandeVel.Resources.AppResources.RenameListDescription;

            ListNameEntry.Placeholder = LandeVel.Resources.AppResources.ListName;

            CancelButton.Text = LandeVel.Resources.AppResources.Cancel;
            RenameButton.Text = LandeVel.Resources.AppResources.Rename;
        }
    }
}
