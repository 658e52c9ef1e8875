using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    /// <summary>
    /// The player bar at the foot of the pages, bound to the one shared player.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiniPlayerView : ContentView
    {
        public MiniPlayerView()
        {
            InitializeComponent();
            BindingContext = App.PlayerViewModel;
        }

        async void OpenPlayer(object sender, EventArgs e)
        {
            var post = App.PlayerViewModel.Post;
            if (post == null)
                return;

            await Application.Current.MainPage.Navigation.PushAsync(new PlayerPage(post));
        }
    }
}
