/*
 * Names the BLE plugin loader so that MvvmCross runs it during setup.
 */
namespace SetupCompanion.Droid.Bootstrap
{
    using MvvmCross.Platform.Plugins;

    public class BlePluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.BLE.PluginLoader>
    {
    }
}
