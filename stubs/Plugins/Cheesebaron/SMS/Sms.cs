/* Stand-in for Cheesebaron.MvxPlugins.SMS (not served here): the task that starts writing a text
 * message. Its loader asks the plugin manager for the platform adaption, which registers the
 * implementation (on Android, one that starts an SMS intent). */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace Cheesebaron.MvxPlugins.SMS
{
    public interface ISmsTask
    {
        void SendSMS(string body, string phoneNumber);
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
