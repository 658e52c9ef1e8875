using LandeVel.Resources;
using LandeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyListPage : ContentPage
    {
        MyListViewModel ViewModel { get; set; }

        public MyListPage()
        {
            InitializeComponent();

            ViewModel = new MyListViewModel();
            BindingContext = ViewModel;

            NewListButton.Text = AppResources.AddCustomListTitle;
            ViewModel.LoadLists();
        }

        /// <summary>
        /// Lists and counts are read again on each appearance, after posts were added or a list
        /// was renamed or deleted.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.LoadLists();
        }
    }
}
