/*
 * A messenger message whose only payload is a GeoPositionV1 that the sender assigns after
 * construction.
 */
using MvvmCross.Plugins.Messenger;

using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;

namespace SetupCompanion.Core.Models
{
    public class LocationUpdateMessage : MvxMessage
    {
        public LocationUpdateMessage(object sender) : base(sender) { }

        public GeoPositionV1 NewPosition { get; set; }
    }
}
