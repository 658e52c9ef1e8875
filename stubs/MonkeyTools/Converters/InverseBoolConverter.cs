// Stand-in for the MonkeyTools package (not served here): a binding converter that negates a bool.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MonkeyTools.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
