/*
 * Lets XAML compose converters: child elements fill Converters, Convert runs them in order, and
 * ConvertBack runs them last to first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// Chains the converters declared inside it in XAML: each one's output is the next one's input.
    /// </summary>
    [ContentProperty(nameof(Converters))]
    public class ValueConverterGroup : IValueConverter
    {
        public List<IValueConverter> Converters { get; } = new List<IValueConverter>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no converters the value passes through unchanged; every stage gets the same
            // targetType, parameter and culture.
            return Converters.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Enumerable.Reverse leaves the list's own order untouched; a stage that throws stops
            // the whole chain.
            return Enumerable.Reverse(Converters).Aggregate(value, (current, converter) => converter.ConvertBack(current, targetType, parameter, culture));
        }
    }
}
