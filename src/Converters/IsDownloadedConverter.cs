using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// A post hash: true when the post is downloaded to the device.
    /// </summary>
    public class IsDownloadedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Models.Preferences.IsDownloaded(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
