/*
 * Chooses a list template by view-model type: ListArticlesViewModel gets ListArticlesView and
 * ListPodcastsViewModel gets ListPodcastsView.
 */
using LandeVel.ViewModels;
using Xamarin.Forms;

namespace LandeVel.Helpers
{
    public class ListItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ListArticlesView { get; set; }
        public DataTemplate ListPodcastsView { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ListArticlesViewModel)
                return ListArticlesView;

            if (item is ListPodcastsViewModel)
                return ListPodcastsView;

            // Items of any other type, or null, get no template.
            return null;
        }
    }
}
