/*
 * Formats a bound date as dd/MM/yyyy with the invariant culture, so the slashes do not follow the
 * device culture. A DateTimeOffset is first moved to the local zone, a DateTime is formatted as it
 * stands, and anything else gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A post date as day/month/year, in local time.
    /// </summary>
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTimeOffset offset:
                    return offset.ToLocalTime().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                case DateTime date:
                    return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
