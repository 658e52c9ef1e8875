using Xamarin.Forms;

namespace LandeVel.Controls
{
    /// <summary>
    /// The reader's WebView showing a post's HTML.
    /// </summary>
    public class WebviewReader : WebView
    {
    }
}
