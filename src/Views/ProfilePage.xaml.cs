/*
 * Shows the user's name and photo and a switch for each preference. Each switch is set from
 * Preferences, then wired so that a toggle saves the value, calls SavePreferences on the view
 * model and sends the "change" message. The name and photo are read again on every appearance.
 */
using System;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        ProfileViewModel ViewModel { get; set; }

        public ProfilePage()
        {
            InitializeComponent();

            Title = AppResources.Profile;
            ViewModel = new ProfileViewModel();
            BindingContext = ViewModel;

            LoadStrings();

            // Each switch starts from the saved value and is wired only afterwards, so setting it
            // here saves nothing.
            SetSwitch(QualityBlogSwitch, Preferences.QualityBlog, value => Preferences.QualityBlog = value);
            SetSwitch(QualityToolsSwitch, Preferences.QualityTools, value => Preferences.QualityTools = value);
            SetSwitch(QualityForHealthSwitch, Preferences.QualityForHealth, value => Preferences.QualityForHealth = value);
            SetSwitch(MetrologyBlogSwitch, Preferences.MetrologyBlog, value => Preferences.MetrologyBlog = value);
            SetSwitch(NewArticlesSwitch, Preferences.NewArticles, value => Preferences.NewArticles = value);
            SetSwitch(NewPodcastsSwitch, Preferences.NewPodcasts, value => Preferences.NewPodcasts = value);
            SetSwitch(NewVideosSwitch, Preferences.NewVideos, value => Preferences.NewVideos = value);
            SetSwitch(DarkModeSwitch, Preferences.DarkMode, value => Preferences.DarkMode = value);
        }

        /// <summary>
        /// The value is set before the Toggled handler is added. If the order were reversed, a
        /// saved true would fire Toggled at construction, so the page would save it again, call
        /// SavePreferences and send "change" before the user touched anything.
        /// </summary>
        void SetSwitch(Switch control, bool value, Action<bool> save)
        {
            control.IsToggled = value;
            control.Toggled += (s, e) =>
            {
                // e.Value is the switch's new state, passed to this switch's own setter.
                save(e.Value);
                ViewModel.SavePreferences();
                // The feed reloads its posts on this message.
                MessagingCenter.Send(this, "change");
            };
        }

        void LoadStrings()
        {
            // The labels and the button are filled from the localized resources at construction.
            LoginButton.Text = AppResources.ButtonLoginText;
            QualityBlogLabel.Text = AppResources.BlogDaQualidade;
            QualityToolsLabel.Text = AppResources.FerramentasDaQualidade;
            QualityForHealthLabel.Text = AppResources.BlogDaQualidadeParaSaude;
            MetrologyBlogLabel.Text = AppResources.BlogMetrologia;
        }

        /// <summary>
        /// Name and photo are read on each appearance, so edits made in EditProfile show on return.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            UserNameLabel.Text = User.Name;
            // An empty or whitespace photo falls back to the theme's UserImageSource resource. Any
            // other value is decoded from base64 into an image.
            UserImage.Source = string.IsNullOrWhiteSpace(User.ImageProfile)
                ? (string)Styles.Styles.GetResource("UserImageSource")
                : Util.ConvertBase64ToImageSource(User.ImageProfile);
        }
    }
}
