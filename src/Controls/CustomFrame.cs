using Xamarin.Forms;

namespace LandeVel.Controls
{
    /// <summary>
    /// A Frame whose CornerRadius sets each corner, as "0, 0, 25, 0" (top left, top right,
    /// bottom left, bottom right).
    /// </summary>
    public class CustomFrame : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(CustomFrame), default(CornerRadius));

        public new CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
