/*
 * Shows a popup where the user names and creates a custom list. The list is saved through a
 * SQLite-backed service, and any caller that was passed in is then asked to reload its lists.
 * Labels are filled from localized resources when the popup is built. The create handler closes
 * the popup before inserting, so a failure is reported as an alert on the main page.
 */
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SQLite;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddListPopup : PopupPage
    {
        public MyListViewModel ViewModel { get; set; }
        public SelectListPage SelectListPage { get; set; }

        /// <summary>
        /// Both callers are optional; a null one is skipped after a successful insert through the
        /// null-conditional calls.
        /// </summary>
        public AddListPopup(MyListViewModel viewModel = null, SelectListPage selectListPage = null)
        {
            InitializeComponent();
            ViewModel = viewModel;
            SelectListPage = selectListPage;
            LoadStrings();
        }

        async void CreateListButton_Clicked(object sender, EventArgs e)
        {
            // The popup is already dismissed here, so the insert and any alert happen after it
            // leaves the screen.
            await PopupNavigation.Instance.PopAsync(true);

            // The connection is disposed only when this block ends, after the refresh calls or the
            // failure alert.
            using (SQLiteConnection conn = App.GetConnection())
            {
                MyListService myListService = new MyListService(conn);

                MyList newMyList = new MyList()
                {
                    Name = ListNameEntry.Text
                };

                bool inserted = await myListService.Insert(newMyList);

                if (inserted)
                {
                    ViewModel?.LoadLists();
                    SelectListPage?.LoadMyLists();
                    ListNameEntry.Text = "";
                }
                else
                    await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.FailAddList, AppResources.Close);
            }
        }

        async void Close_Popup(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// This runs after InitializeComponent because the named controls only exist once the XAML
        /// has loaded.
        /// </summary>
        private void LoadStrings()
        {
            AddListTitleLabel.Text = AppResources.AddCustomListTitle;
            AddListDescriptionLabel.Text = AppResources.AddCustomListDescription;
            ListNameEntry.Placeholder = AppResources.ListName;
            CancelButton.Text = AppResources.Cancel;
            CreateButton.Text = AppResources.Create;
        }
    }
}
