/*
 * Lets the user pick one of their custom lists to add a given post to, offering only lists that do
 * not already hold the post's hash. The constructor loads the lists from the database, and
 * selecting one inserts the post through MyListService, then either pops back or shows an error
 * alert. LoadMyLists is public, and the new-list popup is handed this page. While the page is
 * visible it swaps the app-wide TopBackgroundColor resource and restores it on leaving.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Styles;
using Rg.Plugins.Popup.Services;
using MonkeyTools.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectListPage : ContentPage {

        public ObservableCollection<MyList> MyLists { get; set; }

        public Post Post { get; set; }

        public SelectListPage(Post post) {
            InitializeComponent();
            MyLists = new ObservableCollection<MyList>();
            Post = post;
            // Post must be assigned before this call, because the filter reads Post.Hash.
            LoadMyLists();
            LoadStrings();
        }

        void LoadStrings() {
            Title = AppResources.AddToList;
            AddPostDescriptionLabel.Text = AppResources.AddPostDetails;
            EmptyMyListsLabel.Text = AppResources.NoCustomLists;
        }

        async void NewListButton_Clicked(object sender, System.EventArgs e) {
            await PopupNavigation.Instance.PushAsync(new AddListPopup(null, this));
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            var mylist = e.SelectedItem as MyList;
            using (var conn = App.GetConnection()) {
                var service = new MyListService(conn);
                var insert = await service.InsertPostInList(mylist, Post);
                // On success the page is popped from the main page's navigation stack and a short
                // message is shown.
                if (insert) {
                    await Application.Current.MainPage.Navigation.PopAsync();
                    Message.ShortAlert(AppResources.PostAddedToList);
                } else {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AppName, AppResources.ErrorAddPostToList, AppResources.Close);
                }
            }
        }

        public void LoadMyLists() {
            MyLists.Clear();
            using (var conn = App.GetConnection()) {
                var all = new MyListService(conn).GetLists();
                //mylists without this post
                MyLists = new ObservableCollection<MyList>(all.Where(mylist => !mylist.Posts.Contains(Post.Hash)));
            }
            // When no list remains after filtering, the list view is hidden and the empty-state
            // label is shown in its place.
            if (MyLists.Any()) {
                ListView.IsVisible = true;
                EmptyMyListsLabel.IsVisible = false;
            } else {
                ListView.IsVisible = false;
                EmptyMyListsLabel.IsVisible = true;
            }
            // MyLists now refers to a new collection, so the source is bound again here; the
            // earlier Clear only emptied the old instance.
            ListView.ItemsSource = MyLists;
        }

        public Color currentTopBackgroundColor { get; set; }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Keeps the current color so OnDisappearing can put it back.
            currentTopBackgroundColor = (Color)Styles.Styles.GetResource("TopBackgroundColor");
            App.Current.Resources["TopBackgroundColor"] = Styles.Styles.GetResource("FrameBackgroundColor");
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            App.Current.Resources["TopBackgroundColor"] = currentTopBackgroundColor;
        }
    }
}
