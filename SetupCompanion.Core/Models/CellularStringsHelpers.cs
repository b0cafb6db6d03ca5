/*
 * Shortens a cellular APN for display by removing double quotes and dropping dot-separated parts
 * that carry network-code markers.
 */
using System;
using System.Linq;
using SetupCompanion.Core.Resources;

namespace SetupCompanion.Core.Models
{
    internal static class CellularStringsHelpers
    {
        public static String ApnToHumanReadable(String apn)
        {
            if (String.IsNullOrEmpty(apn)) return apn;
            String[] undesirables = { "MNC", "MCC", "GPRS" };
            apn = apn.Replace(@"""", "");
            var apnParts = apn.Split('.').Select(a => a.ToUpperInvariant()).ToArray();
            // Filtering applies only above three parts; shorter APNs come back with quotes
            // stripped but in their original case.
            if (apnParts.Length > 3)
            {
                String apnString = String.Empty;
                foreach (var part in apnParts)
                {
                    bool isUndesirable = false;
                    foreach (var undesirable in undesirables)
                    {
                        // Substring match on the uppercased part, so "internet.mnc001.mcc234.gprs"
                        // becomes "INTERNET".
                        if (part.Contains(undesirable))
                        {
                            isUndesirable = true;
                        }
                    }
                    if (!isUndesirable)
                    {
                        apnString += part + ".";
                    }
                }
                // Removes the trailing separator; if every part was dropped, the result is an
                // empty string.
                if (apnString.EndsWith("."))
                {
                    apnString = apnString.Substring(0, apnString.Length - 1);
                }
                return apnString;
            }
            return apn;
        }
    }
}
