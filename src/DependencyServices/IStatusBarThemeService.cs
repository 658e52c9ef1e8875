namespace LandeVel.DependencyServices
{
    public enum Theme
    {
        DARK,
        LIGHT,
        LOGIN,
        PLAYER
    }

    /// <summary>
    /// Platform service: colours the phone's status bar for the given look.
    /// </summary>
    public interface IStatusBarThemeService
    {
        void SetStatusBarTheme(Theme theme);
    }
}
