/*
 * Maps a bound value to an opacity: only a boxed true gives 1.0, while false, null or any other
 * value gives 0.5, and converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// True as fully opaque, false as half transparent.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
