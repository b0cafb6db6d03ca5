/* Stand-in for the Android parts of Plugin.BLE and Plugin.Permissions (not served): the BLE
 * adapter type whose scan mode the app sets, and the permissions implementation to which the
 * activities hand Android's permission results. */
using System.Collections.Generic;
using Android.Content.PM;

namespace Plugin.BLE.Android
{
    /// <summary>The Android BLE adapter's scan mode setting.</summary>
    public class Adapter
    {
        public Plugin.BLE.Abstractions.Contracts.ScanMode ScanMode { get; set; }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Stand-in only: the last answer per Android permission name.</summary>
        public Dictionary<string, Permission> Results { get; } = new Dictionary<string, Permission>();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (permissions == null || grantResults == null)
            {
                return;
            }

            for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
            {
                Results[permissions[i]] = grantResults[i];
            }
        }
    }
}
