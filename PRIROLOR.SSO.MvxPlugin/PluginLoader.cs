/*
 * A shared instance lets MvvmCross load this plugin: EnsureLoaded resolves the plugin manager from
 * the container and has it load the platform adaptation.
 */
using MvvmCross.Platform.Plugins;

namespace PRIROLOR.SSO.MvxPlugin
{
    [Preserve(AllMembers = true)]
    public class PluginLoader
        : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = MvvmCross.Platform.Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
