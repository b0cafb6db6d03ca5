/*
 * Each class is an empty bootstrap action whose generic argument names a plugin loader. MvvmCross
 * finds these classes and runs their loaders during setup. Adding or removing a plugin therefore
 * means adding or removing one class here. The loaders come from MvvmCross's own plugins and from
 * the Cheesebaron plugin set.
 */
namespace SetupCompanion.Droid.Bootstrap
{
    using MvvmCross.Platform.Plugins;

    public class ColorPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Color.PluginLoader>
    {
    }

    public class ConnectivityPluginBootstrap : MvxPluginBootstrapAction<Cheesebaron.MvxPlugins.Connectivity.PluginLoader>
    {
    }

    public class DeviceInfoPluginBootstrap : MvxPluginBootstrapAction<Cheesebaron.MvxPlugins.DeviceInfo.PluginLoader>
    {
    }

    public class EmailPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Email.PluginLoader>
    {
    }

    public class JsonPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Json.PluginLoader>
    {
    }

    /// <summary>
    /// Loads the PRIROLOR.SSO login plugin, the only loader here from outside MvvmCross and Cheesebaron.
    /// </summary>
    public class LoginBootstrap : MvxPluginBootstrapAction<PRIROLOR.SSO.MvxPlugin.PluginLoader>
    {
    }

    public class MessengerPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Messenger.PluginLoader>
    {
    }

    public class PhoneCallPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.PhoneCall.PluginLoader>
    {
    }

    public class PictureChooserPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.PictureChooser.PluginLoader>
    {
    }

    public class SettingsPluginBootstrap : MvxPluginBootstrapAction<Cheesebaron.MvxPlugins.Settings.PluginLoader>
    {
    }

    public class SmsPluginBootstrap : MvxPluginBootstrapAction<Cheesebaron.MvxPlugins.SMS.PluginLoader>
    {
    }

    public class VisibilityPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Visibility.PluginLoader>
    {
    }

    public class WebBrowserPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.WebBrowser.PluginLoader>
    {
    }
}
