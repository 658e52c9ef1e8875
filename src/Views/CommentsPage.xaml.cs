/*
 * Shows the comments for one post in a WebView and recolors the app's top bar while the page is
 * visible. The constructor builds a DisqusService for the current dark-mode preference and passes
 * it the post. LoadDisqus then fetches the HTML in the background. OnAppearing saves the shared
 * TopBackgroundColor resource and replaces it with FrameBackgroundColor, and OnDisappearing
 * restores the saved value.
 */
using Rg.Plugins.Popup.Services;
using System;
using LandeVel.Interfaces;
using LandeVel.Models;
using LandeVel.Resources;
using LandeVel.Services;
using LandeVel.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeVel.Views
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentsPage : ContentPage
    {
        private DisqusService disqusService;
		private HtmlWebViewSource _webViewSource;

		public Color currentTopBackgroundColor { get; set; }


		public CommentsPage (Post post)
		{
			InitializeComponent ();
			Title = AppResources.Comments;
            disqusService = new DisqusService(Preferences.DarkMode);
            // The post's parameters must be added before LoadDisqus runs, because GetContent
            // builds the HTML from them.
            disqusService.AddParameters(post);
            this.LoadDisqus();
		}

		/// <summary>
		/// This is async void because the constructor cannot await it, so the WebView stays empty
		/// until GetContent finishes.
		/// </summary>
		private async void LoadDisqus()
		{
			var content = await disqusService.GetContent();
            _webViewSource = new HtmlWebViewSource();
			// The base URL comes from the platform's IBaseUrl implementation so that relative
			// references in the HTML resolve.
			_webViewSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
			_webViewSource.Html = content;
			WebviewComments.Source = _webViewSource;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		    // The current color is saved here so OnDisappearing can put it back.
		    currentTopBackgroundColor = (Color) Styles.Styles.GetResource("TopBackgroundColor");
			Application.Current.Resources["TopBackgroundColor"] = Styles.Styles.GetResource("FrameBackgroundColor");
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			Application.Current.Resources["TopBackgroundColor"] = currentTopBackgroundColor;
		}

	}
}
