using System.Collections.ObjectModel;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LandeVel.ViewModels
{
    /// <summary>
    /// The lists tab: Favorites, Downloads and the user's own lists.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class MyListViewModel : BaseViewModel
    {
        public ObservableCollection<MyList> Lists { get; } = new ObservableCollection<MyList>();

        private MyList _listSelected;
        public MyList ListSelected
        {
            get => _listSelected;
            set
            {
                SetProperty(ref _listSelected, value);
                // Opens the list and clears the selection, so the same row can be tapped again.
                if (ListSelected != null)
                {
                    Application.Current.MainPage.Navigation.PushAsync(new MyListPostsPage(_listSelected));
                    ListSelected = null;
                }
            }
        }

        public Command NewListCommand { get; }

        public MyListViewModel()
        {
            NewListCommand = new Command(async () => await PopupNavigation.Instance.PushAsync(new AddListPopup(this)));
        }

        /// <summary>
        /// The built-in lists have no identifier; their posts come from the preferences.
        /// </summary>
        public void LoadLists()
        {
            Lists.Clear();
            Lists.Add(new MyList { Name = AppResources.Favorites, Posts = Preferences.FavoritePosts });
            Lists.Add(new MyList { Name = AppResources.Downloads, Posts = Preferences.DownloadPosts });

            using (var conn = App.GetConnection())
            {
                foreach (var list in new MyListService(conn).GetLists())
                    Lists.Add(list);
            }
        }
    }
}
