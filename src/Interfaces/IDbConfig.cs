namespace LandeVel.Interfaces
{
    /// <summary>
    /// Platform service: where the SQLite database file lives.
    /// </summary>
    public interface IDbConfig
    {
        string DBPath { get; }
    }
}
