/*
 * Picks the play or pause icon file from the current theme's resources by the playing flag;
 * one-way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeVel.Converters
{
    /// <summary>
    /// Playing or not as the theme's pause or play image.
    /// </summary>
    public class PlayingToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool counts as not playing and shows the play image.
            return ImageSource.FromFile((string)Styles.Styles.GetResource(value is true ? "PauseImageSource" : "PlayImageSource"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
