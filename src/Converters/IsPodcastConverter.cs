using System;
using System.Globalization;
using LandeVel.Enums;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A blog (EBlogs or its id): true for the podcast blog.
    /// </summary>
    public class IsPodcastConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EBlogToStringConverter.ToBlog(value) == EBlogs.QUALICAST;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
