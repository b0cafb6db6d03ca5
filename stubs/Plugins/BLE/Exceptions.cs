/* Stand-in for Plugin.BLE's exceptions namespace (not served here). VMTService imports it but
 * names none of its types, so it holds only a marker that makes the namespace exist. */
namespace Plugin.BLE.Abstractions.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}
