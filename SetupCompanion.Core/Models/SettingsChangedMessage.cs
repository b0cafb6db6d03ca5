/*
 * Carries nothing but its sender; receiving it is the whole signal.
 */
using MvvmCross.Plugins.Messenger;

namespace SetupCompanion.Core.Models
{
    public class SettingsChangedMessage : MvxMessage
    {
        public SettingsChangedMessage(object sender) : base(sender) { }
    }
}
