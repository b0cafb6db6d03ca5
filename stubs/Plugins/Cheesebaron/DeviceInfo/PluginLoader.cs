/* Stand-in for Cheesebaron.MvxPlugins.DeviceInfo's plugin loader (not served here): registers this
 * machine's device info as the IDeviceInfo singleton. */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace Cheesebaron.MvxPlugins.DeviceInfo
{
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<IDeviceInfo>(new MachineDeviceInfo());
        }
    }
}
