/*
 * Carries nothing but its sender; receiving it is the whole signal.
 */
using MvvmCross.Plugins.Messenger;

namespace SetupCompanion.Core.Models
{
    public class LocationLoadedMessage : MvxMessage
    {
        public LocationLoadedMessage(object sender) : base(sender) { }
    }
}
