/*
 * Registers LoginTask as the ILoginTask implementation when MvvmCross loads this plugin.
 */
using PRIROLOR.SSO.MvxPlugin.Interfaces;

using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace PRIROLOR.SSO.MvxPlugin.Droid
{
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin 
    {
        public void Load()
        {
            Mvx.RegisterType<ILoginTask, LoginTask>();
        }
    }
}
