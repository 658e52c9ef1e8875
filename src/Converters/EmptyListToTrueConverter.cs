using System;
using System.Globalization;
using System.Collections;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A list: true when it is missing or has no items.
    /// </summary>
    public class EmptyListToTrueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is IEnumerable list) || !list.GetEnumerator().MoveNext();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
