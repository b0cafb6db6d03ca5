/* Stand-in for Mono.Android's Android.Runtime (the host, not rebuilt): the peer interface, handle
 * ownership, the Register/GeneratedEnum/Preserve attributes, JavaCast and the resource id manager
 * that Resource.designer.cs calls. */
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method
        | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }

        public string Signature { get; }

        public string Connector { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field
        | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        /// <summary>
        /// A null instance gives null; an instance of another type throws, as a failed Java cast does.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance)
            where TResult : class, IJavaObject
        {
            if (instance == null)
            {
                return null;
            }

            if (instance is TResult result)
            {
                return result;
            }

            throw new InvalidCastException($"{instance.GetType().FullName} cannot be cast to {typeof(TResult).FullName}");
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>Ids are the constants of Resource.designer.cs; nothing to renumber here.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
