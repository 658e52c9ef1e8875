// Stand-in for the FFImageLoading.Forms package (not served here): what a CachedImage transformation is.
namespace FFImageLoading.Forms
{
    /// <summary>A change applied to a loaded picture (the transformations are held, not drawn, here).</summary>
    public interface ITransformation
    {
    }
}
