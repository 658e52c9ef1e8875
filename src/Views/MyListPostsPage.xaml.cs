/*
 * Displays a list's posts through a view model built from this page and the list, adding a toolbar
 * menu tied to its command and forwarding appearance; public methods let callers retitle the page
 * and replace its buttons.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LandeVel.ViewModels;
using LandeVel.Models;
using LandeVel.Resources;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyListPostsPage : ContentPage
    {
        private MyListPostsViewModel ViewModel;
        private ToolbarItem _menu = new ToolbarItem { IconImageSource = ("dots"), Priority = 0 };

        public MyListPostsPage(MyList myList)
        {
            InitializeComponent();
            Title = myList.Name;
            ViewModel = new MyListPostsViewModel(this, myList);

            // Lists whose name equals the localized Favorites or Downloads text get no menu item.
            if (!myList.Name.Equals(AppResources.Favorites) && !myList.Name.Equals(AppResources.Downloads))
            {
                _menu.Command = ViewModel.MenuCommand;
                ToolbarItems.Add(_menu);
            }
            BindingContext = ViewModel;
        }

        public void RefreshTitle(string newName)
        {
            Title = newName;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs the view model's handler on every appearance, after the base call.
            ViewModel.OnAppearing();
        }

        public void AddButton(View button)
        {
            buttonsContainer.Children.Add(button);
        }

        public void ClearButtons()
        {
            buttonsContainer.Children.Clear();
        }
    }
}
