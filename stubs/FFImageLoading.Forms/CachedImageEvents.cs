// Stand-in for the FFImageLoading.Forms package (not served here): the event arguments of CachedImage.
using System;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        /// <summary>Arguments of CachedImage.Finish.</summary>
        public class FinishEventArgs : EventArgs
        {
        }
    }
}
