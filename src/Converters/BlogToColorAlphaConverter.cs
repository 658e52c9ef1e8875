using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A blog (EBlogs or its id) as the blog's colour, partly transparent, behind text over an image.
    /// </summary>
    public class BlogToColorAlphaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BlogToColorConverter.GetColor(EBlogToStringConverter.ToBlog(value)).MultiplyAlpha(0.8);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
