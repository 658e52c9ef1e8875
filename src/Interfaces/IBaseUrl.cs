namespace LandeVel.Interfaces
{
    /// <summary>
    /// Platform service: the base address of the bundled web files (style.css, style_dark.css).
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
