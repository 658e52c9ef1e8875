/*
 * Turns a bound blog value into the blog's display name from AppResources. ToBlog, which the
 * colour converters also call, accepts an EBlogs or an int id and gives null for anything else;
 * Convert then picks the resource string for each blog, with empty text for null or for a blog
 * that has no name listed.
 */
using System;
using System.Globalization;
using LandeVel.Enums;
using LandeVel.Resources;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A blog (EBlogs or its id) as the blog's name.
    /// </summary>
    public class EBlogToStringConverter : IValueConverter
    {
        /// <summary>
        /// The blog of a bound value: an EBlogs, or a blog id as Post.Blog.Id holds it.
        /// </summary>
        internal static EBlogs? ToBlog(object value)
        {
            switch (value)
            {
                case EBlogs blog:
                    return blog;
                case int id:
                    // Any int is cast, even one that names no EBlogs member; such a value falls
                    // through to the default branch in Convert.
                    return (EBlogs)id;
                default:
                    return null;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (ToBlog(value))
            {
                case EBlogs.BLOG_QUALIDADE:
                    return AppResources.BlogDaQualidade;
                case EBlogs.QUALICAST:
                    return AppResources.Qualicast;
                case EBlogs.FERRAMENTAS_QUALIDADE:
                    return AppResources.FerramentasDaQualidade;
                case EBlogs.BLOG_METROLOGIA:
                    return AppResources.BlogMetrologia;
                case EBlogs.QUALIDADE_PARA_SAUDE:
                    return AppResources.BlogDaQualidadeParaSaude;
                default:
                    // Null and unnamed blogs give an empty string.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
