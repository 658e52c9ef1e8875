/*
 * Flips a bound bool in both binding directions, so it can serve a two-way binding.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// Negates a bool, both ways.
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-bool isn't true, so it gives true.
            return !(value is true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is true);
        }
    }
}
