/*
 * Holds the dark-mode palette and icon names as static readonly fields and copies them into the
 * application-wide resource dictionary when SetDynamicResources is called. Each value goes under a
 * key spelled exactly like its field. Views that bind these keys as dynamic resources update when
 * an entry is replaced, so a theme switch needs no page rebuild. LightTheme writes the same 28
 * keys, so whichever theme ran last decides every entry.
 */
using Xamarin.Forms;

namespace LandeVel.Styles
{
    public class DarkTheme
    {
        #region Dark Theme Delaraations

        /// <summary>
        /// Six-digit hex strings given to Color.FromHex are read as opaque RGB, so these colors
        /// carry no transparency.
        /// </summary>
        private static readonly Color FrameBackgroundColor = Color.FromHex("#151515");
        private static readonly Color ReadFrameBackgroundColor = Color.FromHex("#000000");
        private static readonly Color PrimaryTextColor = Color.FromHex("#FFFFFF");
        private static readonly Color PostTitleColor = Color.FromHex("#C0C0C0");
        private static readonly Color ReadPostTextColor = Color.FromHex("#C0C0C0");
        /// <summary>
        /// Eight hex digits are read alpha first: 0x80 is 128 of 255, so disabled text is #F4F4F4
        /// at about 50% opacity.
        /// </summary>
        private static readonly Color PrimaryDisableTextColor = Color.FromHex("#80F4F4F4");
        private static readonly Color SecondaryTextColor = Color.FromHex("#707070");
        private static readonly Color PageBackgroundColor = Color.FromHex("#000000");
        /// <summary>
        /// The leading 0x1A is 26 of 255, about 10% opacity, so this tab bar background is almost
        /// fully transparent, unlike the opaque white in the light theme.
        /// </summary>
        private static readonly Color TabBarBackgroundColor = Color.FromHex("#1A222222");
        /// <summary>
        /// The selected tab and the toolbar text share #27AAE1 in both themes, so the accent does
        /// not change with mode.
        /// </summary>
        private static readonly Color TabBarSelectedColor = Color.FromHex("#27AAE1");
        private static readonly Color TabBarUnselectedColor = Color.Gray;
        private static readonly Color ProfileLabelColor = Color.FromHex("#C0C0C0");
        private static readonly Color TopBackgroundColor = Color.FromHex("#151515");
        private static readonly Color ActivityIndicatorColor = Color.White;
        private static readonly Color ToolBarTextColor = Color.FromHex("#27AAE1");
        private static readonly Color PreferencesGroupTitleContainerBackgroundColor = Color.FromHex("#0A0A0A");
        private static readonly Color SeparatorColor = Color.FromHex("#161616");

        /// <summary>
        /// These are image names, not paths. The dark set uses unprefixed names, while LightTheme
        /// uses dark_-prefixed ones for the same keys.
        /// </summary>
        private static readonly string CloseImageSource = "close";
        private static readonly string PlayImageSource = "play_circle";
        private static readonly string PauseImageSource = "pause_circle";
        private static readonly string CellphoneImageSource = "cellphone";
        private static readonly string FactoryImageSource = "factory";
        private static readonly string PhoneImageSource = "phone";
        private static readonly string AppleImageSource = "apple";
        /// <summary>
        /// This is the one icon name that is identical in both themes.
        /// </summary>
        private static readonly string LinkedinImageSource = "linkedin_blue";
        private static readonly string DownloadedImageSource = "cellphone_arrow_down";
        private static readonly string FavoriteImageSource = "star_gray";
        private static readonly string UserImageSource = "user_default";

        #endregion
        /// <summary>
        /// Needs Application.Current to exist, so it can only run after the Application object is
        /// created. Each indexer assignment adds the key or replaces an earlier value, so calling
        /// this again, or after LightTheme, simply overwrites every entry.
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
            // The Styles status-bar setters also write this key, so a later call to them replaces
            // this value, for example with white for the player.
            Application.Current.Resources["ToolBarTextColor"] = ToolBarTextColor;
            Application.Current.Resources["PreferencesGroupTitleContainerBackgroundColor"] = PreferencesGroupTitleContainerBackgroundColor;
            Application.Current.Resources["SeparatorColor"] = SeparatorColor;
            // Image names are stored as plain strings, so XAML consumers receive the name and
            // convert it to an image themselves.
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
