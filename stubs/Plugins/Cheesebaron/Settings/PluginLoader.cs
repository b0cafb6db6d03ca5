/* Stand-in for Cheesebaron.MvxPlugins.Settings' plugin loader (not served here): registers the
 * JSON file settings as the ISettings singleton. */
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace Cheesebaron.MvxPlugins.Settings
{
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<ISettings>(new JsonSettings());
        }
    }
}
