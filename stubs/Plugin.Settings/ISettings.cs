// Stand-in for the Plugin.Settings package (not served here): the settings interface, for the value types the app stores.
namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Key-value settings that last across launches.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        long GetValueOrDefault(string key, long defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, bool value);

        bool AddOrUpdateValue(string key, long value);

        bool Contains(string key);

        void Remove(string key);
    }
}
