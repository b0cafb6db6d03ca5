/* Stand-in for Cheesebaron.MvxPlugins.Connectivity's plugin loader (not served here): registers
 * the connectivity state as the IConnectivity singleton. */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace Cheesebaron.MvxPlugins.Connectivity
{
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<IConnectivity>(new ConnectivityState());
        }
    }
}
