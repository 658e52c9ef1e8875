/*
 * Chooses the read or the unread post cell for a list row, depending on whether Preferences lists
 * the post's hash as read.
 */
using LandeVel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeVel.Helpers
{
    [Preserve(AllMembers = true)]
    public class PostListItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PostViewCell { get; set; }
        public DataTemplate ReadPostViewCell { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Null rows get the unread cell without consulting Preferences.
            if (item == null)
                return this.PostViewCell;

            // A hash that is null or blank, or an empty read list, makes IsRead false, so the row
            // gets the unread cell.
            if (Preferences.IsRead((item as Post).Hash))
                return this.ReadPostViewCell;

            return this.PostViewCell;
        }
    }
}
