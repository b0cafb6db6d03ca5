using System;

namespace SetupCompanion.Core.Helpers
{
    /// <summary>
    ///     Attribute used to preserve classes during AOT compilation
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor |
                    AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event |
                    AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method |
                    AttributeTargets.Property | AttributeTargets.Struct)]
    public sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        ///     Whether to preserve all members
        /// </summary>
        public bool AllMembers;

        /// <summary>
        ///     Whether to preserve the conditional methods
        /// </summary>
        public bool Conditional;
    }
}
