// Stand-in for the FFImageLoading.Forms package (not served here): an Image that reports when its picture is loaded.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An Image with the loading options the XAML sets; Finish is raised each time a Source is set
    /// (there is no download to wait for here).
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(
            nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
            defaultValueCreator: b => new List<ITransformation>());

        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(
            nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(
            nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        /// <summary>Shown while the Source loads.</summary>
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        /// <summary>Lay out again once the picture is in.</summary>
        public bool InvalidateLayoutAfterLoaded { get; set; }

        /// <summary>Raised when the picture of the Source has loaded.</summary>
        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName && Source != null)
            {
                if (InvalidateLayoutAfterLoaded)
                    InvalidateMeasure();
                Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
            }
        }
    }
}
