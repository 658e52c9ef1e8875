using System;
using System.Globalization;
using LandeVel.Enums;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A blog (EBlogs or its id) as the blog's colour.
    /// </summary>
    public class BlogToColorConverter : IValueConverter
    {
        /// <summary>
        /// Each blog's colour; an unknown blog gets the app's primary colour.
        /// </summary>
        internal static Color GetColor(EBlogs? blog)
        {
            switch (blog)
            {
                case EBlogs.QUALICAST:
                    return Color.FromHex("#8E44AD");
                case EBlogs.FERRAMENTAS_QUALIDADE:
                    return Color.FromHex("#F39C12");
                case EBlogs.BLOG_METROLOGIA:
                    return Color.FromHex("#16A085");
                case EBlogs.QUALIDADE_PARA_SAUDE:
                    return Color.FromHex("#E74C3C");
                default:
                    return Color.FromHex("#27AAE1");
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetColor(EBlogToStringConverter.ToBlog(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
