/*
 * Chooses a template by view-model type: PostsViewModel gets PostsView and PodcastsViewModel gets
 * PodcastsView.
 */
using LandeVel.Models;
using LandeVel.ViewModels;
using Xamarin.Forms;

namespace LandeVel.Helpers
{
    public class ItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PostsView { get; set; }
        public DataTemplate PodcastsView { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PostsViewModel)
                return PostsView;

            if (item is PodcastsViewModel)
                return PodcastsView;

            // Any other item, including null, gets no template.
            return null;
        }
    }
}
