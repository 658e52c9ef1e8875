/*
 * Chooses between a normal podcast cell and a listened cell, using the read-hash list kept in
 * Preferences.
 */
using LandeVel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeVel.Helpers
{
    [Preserve(AllMembers = true)]
    public class PodcastListItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PodcastViewCell { get; set; }
        public DataTemplate ListenedPodcastViewCell { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var post = item as Post;
            // Anything that is not a Post, including null, gets the normal cell.
            if (post == null)
                return this.PodcastViewCell;

            // Listened state comes from Preferences.IsRead, which reads the same hash list that
            // marks articles as read.
            if (Preferences.IsRead(post.Hash))
                return this.ListenedPodcastViewCell;

            return this.PodcastViewCell;
        }
    }
}
