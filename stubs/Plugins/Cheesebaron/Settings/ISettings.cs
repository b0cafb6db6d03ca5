/* Stand-in for Cheesebaron.MvxPlugins.Settings (not served here): the key-value settings that the
 * app reads and writes (strings, bools, ints, a DateTime expiry and a Guid user id). */
namespace Cheesebaron.MvxPlugins.Settings.Interfaces
{
    public interface ISettings
    {
        /// <summary>The value stored under the key, or defaultValue when there is none or it is not a T.</summary>
        T GetValue<T>(string key, T defaultValue = default);

        /// <summary>Stores the value under the key; true when the stored value changed.</summary>
        bool AddOrUpdateValue<T>(string key, T value);

        bool Contains(string key);

        /// <summary>Removes the key; true when it was there.</summary>
        bool DeleteValue(string key);
    }
}
