/* Stand-in for Cheesebaron.MvxPlugins.Settings.Subscriptions (not served here). VMTControlViewModel
 * imports the namespace but names none of its types, so it holds only a marker that makes the
 * namespace exist. */
namespace Cheesebaron.MvxPlugins.Settings.Subscriptions
{
    internal static class NamespaceMarker
    {
    }
}
