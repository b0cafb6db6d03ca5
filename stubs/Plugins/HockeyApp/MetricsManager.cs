/* Stand-in for HockeyApp's portable analytics (MetricsManager, not served here): each event, with
 * its properties and measurements, is written to the MvvmCross trace under the tag "HockeyApp". */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MvvmCross.Platform;

namespace HockeyApp
{
    public static class MetricsManager
    {
        private const string Tag = "HockeyApp";

        public static void TrackEvent(string eventName)
        {
            TrackEvent(eventName, null, null);
        }

        public static void TrackEvent(string eventName, IDictionary<string, string> properties)
        {
            TrackEvent(eventName, properties, null);
        }

        public static void TrackEvent(string eventName, IDictionary<string, string> properties, IDictionary<string, double> measurements)
        {
            var text = new StringBuilder("event ").Append(eventName);
            if (properties != null && properties.Count > 0)
            {
                text.Append(" properties {")
                    .Append(string.Join(", ", properties.Select(p => p.Key + "=" + (p.Value ?? "null"))))
                    .Append('}');
            }

            if (measurements != null && measurements.Count > 0)
            {
                text.Append(" measurements {")
                    .Append(string.Join(", ", measurements.Select(m => m.Key + "=" + m.Value.ToString(CultureInfo.InvariantCulture))))
                    .Append('}');
            }

            // The text goes in as an argument so that braces in values are not read as a format.
            Mvx.TaggedTrace(Tag, "{0}", text.ToString());
        }
    }
}
