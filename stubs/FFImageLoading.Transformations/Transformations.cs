// Stand-in for the FFImageLoading.Transformations package (not served here): the transformations the XAML names, as plain holders.
using FFImageLoading.Forms;

namespace FFImageLoading.Transformations
{
    /// <summary>Shows the picture in shades of grey.</summary>
    public class GrayscaleTransformation : ITransformation
    {
    }

    /// <summary>Crops the picture to a circle.</summary>
    public class CircleTransformation : ITransformation
    {
    }

    /// <summary>Blurs the picture by Radius.</summary>
    public class BlurredTransformation : ITransformation
    {
        public double Radius { get; set; }
    }
}
