/*
 * Returns one of three data templates for a welcome slide by matching the item, which must be a
 * string, against fixed keys.
 */
using Xamarin.Forms;
using LandeVel.Models;
using PanCardView;

namespace LandeVel.Helpers
{
	public class WelcomeItemTemplateSelector : DataTemplateSelector
	{
        public DataTemplate First { get; set; }
        public DataTemplate Second { get; set; }
        public DataTemplate Third { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var slide = (string)item;
            var welcome = (CoverFlowView)container;

            switch (slide)
            {
                // Matching is case-sensitive, so any other string, or a null item, falls through
                // to return null.
                case "first": return First;
                case "second": return Second;
                case "third": return Third;
            }

            return null;
        }

    }
}
