/*
 * Holds the light-mode palette and icon names and writes them into the application resource
 * dictionary under the same 28 keys that DarkTheme uses. Because the key set matches, running this
 * method fully replaces the dark values, and views bound to the keys as dynamic resources repaint.
 * Styles.SetDynamicResources picks this class whenever the dark-mode preference is off.
 */
using Xamarin.Forms;

namespace LandeVel.Styles
{
    public class LightTheme
    {
        #region Light Theme Declarations

        /// <summary>
        /// Frames stay pure white while the page background is #F7F7F7, so frames stand out
        /// slightly from the page.
        /// </summary>
        private static readonly Color FrameBackgroundColor = Color.White;
        private static readonly Color ReadFrameBackgroundColor = Color.FromHex("#F7F7F7");
        private static readonly Color PrimaryTextColor = Color.FromHex("#000000");
        private static readonly Color PostTitleColor = Color.FromHex("#404040");
        /// <summary>
        /// Read-post text uses the same #C0C0C0 as in the dark theme, so the read state looks the
        /// same in either mode.
        /// </summary>
        private static readonly Color ReadPostTextColor = Color.FromHex("#C0C0C0");
        private static readonly Color PrimaryDisableTextColor = Color.FromHex("#999999");
        /// <summary>
        /// Secondary text uses the built-in gray here, whereas the dark theme uses the darker
        /// #707070.
        /// </summary>
        private static readonly Color SecondaryTextColor = Color.Gray;
        private static readonly Color PageBackgroundColor = Color.FromHex("#F7F7F7");
        private static readonly Color TabBarBackgroundColor = Color.White;
        private static readonly Color TabBarSelectedColor = Color.FromHex("#27AAE1");
        private static readonly Color TabBarUnselectedColor = Color.Gray;
        private static readonly Color ProfileLabelColor = Color.FromHex("#404040");
        private static readonly Color TopBackgroundColor = Color.FromHex("#F7F7F7");
        /// <summary>
        /// Black replaces the dark theme's white so the spinner contrasts with the light
        /// background.
        /// </summary>
        private static readonly Color ActivityIndicatorColor = Color.Black;
        private static readonly Color ToolBarTextColor = Color.FromHex("#27AAE1");
        private static readonly Color PreferencesGroupTitleContainerBackgroundColor = Color.FromHex("#EFEFF3");
        private static readonly Color SeparatorColor = Color.FromHex("#E5E5E5");

        /// <summary>
        /// Each icon name gains a dark_ prefix over the dark theme's name, except
        /// LinkedinImageSource, which is shared, and UserImageSource, which is a different name
        /// altogether.
        /// </summary>
        private static readonly string CloseImageSource = "dark_close";
        private static readonly string PlayImageSource = "dark_play_circle";
        private static readonly string PauseImageSource = "dark_pause_circle";
        private static readonly string CellphoneImageSource = "dark_cellphone";
        private static readonly string FactoryImageSource = "dark_factory";
        private static readonly string PhoneImageSource = "dark_phone";
        private static readonly string AppleImageSource = "dark_apple";
        private static readonly string LinkedinImageSource = "linkedin_blue";
        private static readonly string DownloadedImageSource = "dark_cellphone_arrow_down";
        private static readonly string FavoriteImageSource = "dark_star";
        /// <summary>
        /// The dark theme maps this key to user_default, so views reading UserImageSource show a
        /// different image per mode.
        /// </summary>
        private static readonly string UserImageSource = "account_circle";

        #endregion
        /// <summary>
        /// Must be called after Application.Current exists. Each indexer assignment adds or
        /// replaces its key, so every dark value written earlier is overwritten.
        /// </summary>
        public static void SetDynamicResources()
        {
            Application.Current.Resources["FrameBackgroundColor"] = FrameBackgroundColor;
            Application.Current.Resources["ReadFrameBackgroundColor"] = ReadFrameBackgroundColor;
            Application.Current.Resources["PrimaryTextColor"] = PrimaryTextColor;
            Application.Current.Resources["PostTitleColor"] = PostTitleColor;
            Application.Current.Resources["ReadPostTextColor"] = ReadPostTextColor;
            Application.Current.Resources["PrimaryDisableTextColor"] = PrimaryDisableTextColor;
            Application.Current.Resources["SecondaryTextColor"] = SecondaryTextColor;
            Application.Current.Resources["PageBackgroundColor"] = PageBackgroundColor;
            Application.Current.Resources["TabBarBackgroundColor"] = TabBarBackgroundColor;
            Application.Current.Resources["TabBarSelectedColor"] = TabBarSelectedColor;
            Application.Current.Resources["TabBarUnselectedColor"] = TabBarUnselectedColor;
            Application.Current.Resources["ProfileLabelColor"] = ProfileLabelColor;
            Application.Current.Resources["TopBackgroundColor"] = TopBackgroundColor;
            Application.Current.Resources["ActivityIndicatorColor"] = ActivityIndicatorColor;
            // This key is also rewritten by the Styles status-bar setters, so its final value
            // depends on which of them ran last.
            Application.Current.Resources["ToolBarTextColor"] = ToolBarTextColor;
            Application.Current.Resources["PreferencesGroupTitleContainerBackgroundColor"] = PreferencesGroupTitleContainerBackgroundColor;
            Application.Current.Resources["SeparatorColor"] = SeparatorColor;
            Application.Current.Resources["CloseImageSource"] = CloseImageSource;
            Application.Current.Resources["PlayImageSource"] = PlayImageSource;
            Application.Current.Resources["PauseImageSource"] = PauseImageSource;
            Application.Current.Resources["CellphoneImageSource"] = CellphoneImageSource;
            Application.Current.Resources["FactoryImageSource"] = FactoryImageSource;
            Application.Current.Resources["PhoneImageSource"] = PhoneImageSource;
            Application.Current.Resources["AppleImageSource"] = AppleImageSource;
            Application.Current.Resources["LinkedinImageSource"] = LinkedinImageSource;
            Application.Current.Resources["DownloadedImageSource"] = DownloadedImageSource;
            Application.Current.Resources["FavoriteImageSource"] = FavoriteImageSource;
            Application.Current.Resources["UserImageSource"] = UserImageSource;
        }
    }
}
