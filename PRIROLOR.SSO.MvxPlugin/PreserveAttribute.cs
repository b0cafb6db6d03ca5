/*
 * Defines a marker attribute with two flags that can go on types and members; LoginOptions and
 * PluginLoader apply it with AllMembers set.
 */
using System;

namespace PRIROLOR.SSO.MvxPlugin
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class PreserveAttribute : Attribute
    {
        public Boolean AllMembers;
        public Boolean Conditional;
    }
}
