// Stand-in for the Rg.Plugins.Popup package (not served here): the popup animation settings the XAML sets.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>Where a popup comes in from or goes out to.</summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// A popup that scales and moves in and out; the values are held, there is no screen to animate.
    /// </summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}
