/*
 * Chooses between the two theme palettes from Preferences.DarkMode and asks a platform status-bar
 * service to show a matching theme. Every status-bar setter also rewrites the shared
 * ToolBarTextColor resource. SetStyles runs both steps, while the named setters force one
 * status-bar theme regardless of the preference.
 */
using LandeVel.DependencyServices;
using LandeVel.Models;
using Xamarin.Forms;

namespace LandeVel.Styles
{
    public class Styles
    {
        public static void SetStyles()
        {
            SetDynamicResources();
            SetStatusBarTheme();
        }

        public static void SetStatusBarTheme()
        {
            // Restores the accent color, undoing the white written by SetPlayerStatusBarTheme.
            Application.Current.Resources["ToolBarTextColor"] = Color.FromHex("#27AAE1");

            // The platform implementation is looked up on every call and not cached between calls.
            IStatusBarThemeService _statusBarThemeService = Xamarin.Forms.DependencyService.Get<IStatusBarThemeService>();
            if (Preferences.DarkMode)
            {
                _statusBarThemeService.SetStatusBarTheme(Theme.DARK);
            }
            else
            {
                _statusBarThemeService.SetStatusBarTheme(Theme.LIGHT);
            }
        }

        public static void SetLoginStatusBarTheme()
        {
            Application.Current.Resources["ToolBarTextColor"] = Color.FromHex("#27AAE1");
            IStatusBarThemeService _statusBarThemeService = Xamarin.Forms.DependencyService.Get<IStatusBarThemeService>();
            _statusBarThemeService.SetStatusBarTheme(Theme.LOGIN);
        }

        public static void SetPlayerStatusBarTheme()
        {
            // White is the only non-accent toolbar color written here, and any other setter puts
            // #27AAE1 back.
            Application.Current.Resources["ToolBarTextColor"] = Color.White;
            IStatusBarThemeService _statusBarThemeService = Xamarin.Forms.DependencyService.Get<IStatusBarThemeService>();
            _statusBarThemeService.SetStatusBarTheme(Theme.PLAYER);
        }

        public static void SetLightStatusBarTheme()
        {
            Application.Current.Resources["ToolBarTextColor"] = Color.FromHex("#27AAE1");
            IStatusBarThemeService _statusBarThemeService = Xamarin.Forms.DependencyService.Get<IStatusBarThemeService>();
            _statusBarThemeService.SetStatusBarTheme(Theme.LIGHT);
        }

        public static void SetDarkStatusBarTheme()
        {
            Application.Current.Resources["ToolBarTextColor"] = Color.FromHex("#27AAE1");
            IStatusBarThemeService _statusBarThemeService = Xamarin.Forms.DependencyService.Get<IStatusBarThemeService>();
            _statusBarThemeService.SetStatusBarTheme(Theme.DARK);
        }

        /// <summary>
        /// Only the chosen theme writes. This works because both themes write the same keys, so no
        /// value from the other mode survives.
        /// </summary>
        public static void SetDynamicResources()
        {
            if (Preferences.DarkMode)
            {
                DarkTheme.SetDynamicResources();
            }
            else
            {
                LightTheme.SetDynamicResources();
            }
        }

        /// <summary>
        /// Returns whatever the last theme or status-bar call stored, for example "close" for
        /// CloseImageSource in dark mode and "dark_close" in light mode. The result is typed
        /// object, so callers must cast it.
        /// </summary>
        public static object GetResource(string resourceName)
        {
            return Application.Current.Resources[resourceName];
        }
    }
}
