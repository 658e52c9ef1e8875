using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A list's post hashes, joined as "hash:" (MyList.Posts), as the number of posts.
    /// </summary>
    public class PostsHashesCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Length ?? 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
