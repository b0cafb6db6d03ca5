/*
 * Maps a Wi-Fi status code to a localized display string from AppStrings, with a separate message
 * when an error status mentions an invalid key.
 */
using System;
using System.Linq;
using SetupCompanion.Core.Resources;

namespace SetupCompanion.Core.Models
{
    internal static class WifiStatusStrings
    {
        public static readonly string NotConnected = "not-connected";
        public static readonly string Connecting = "connecting";
        public static readonly string Connected = "connected";
        public static readonly string Error = "error.";
        public static readonly string Unknown = "unknown.";

        public static String ToHumanReadable(String status)
        {
            // Default result, so "not-connected", "unknown." and any unrecognized code all read as
            // not connected.
            var result = AppStrings.WifiNotConnected;
            if (status == Connected)
            {
                result = AppStrings.WifiConnected;
            }
            else if (status == Connecting)
            {
                result = AppStrings.WifiConnecting;
            }
            else if (status.Contains(Error))
            {
                // Checked only inside the error branch, so "error.invalid-key" gives the password
                // message while other error codes give the general one.
                if(status.Contains("invalid-key"))
                {
                    result = AppStrings.WifiInvalidPassword;
                }
                else
                {
                    result = AppStrings.WifiGeneralError;
                }
            }
            return result;
        }
    }
}
