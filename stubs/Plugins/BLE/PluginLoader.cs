/* Stand-in for MvvmCross' BLE plugin loader (not served here): named by the Android project's
 * bootstrap, it asks the plugin manager for the platform adaption, which registers the adapter. */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Plugins.BLE
{
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
