/* Stand-in for Mono.Android's Android.Util (the host, not rebuilt): Log (recorded by the host),
 * IAttributeSet, TypedValue.ApplyDimension, DisplayMetrics. */
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string message) => Write("D", tag, message);

        public static int Info(string tag, string message) => Write("I", tag, message);

        public static int Warn(string tag, string message) => Write("W", tag, message);

        public static int Error(string tag, string message) => Write("E", tag, message);

        private static int Write(string priority, string tag, string message)
        {
            var line = $"{priority}/{tag}: {message}";
            AndroidHost.RecordLog(line);
            return line.Length;
        }
    }

    /// <summary>The attributes of a view's XML element.</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }

    /// <summary>Stand-in only: an attribute set that the layout inflater can build from an XML element.</summary>
    public class AttributeSet : IAttributeSet
    {
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        /// <summary>Adds an attribute by its qualified name, e.g. "android:id" or "local:MvxBind".</summary>
        public void Add(string name, string value)
        {
            _attributes.Add(new KeyValuePair<string, string>(name, value));
        }

        public int AttributeCount => _attributes.Count;

        public string GetAttributeName(int index) => _attributes[index].Key;

        public string GetAttributeValue(int index) => _attributes[index].Value;

        /// <summary>Matches the local name (after any prefix); the namespace is not checked.</summary>
        public string GetAttributeValue(string namespaceUri, string name)
        {
            foreach (var pair in _attributes)
            {
                var key = pair.Key;
                var colon = key.IndexOf(':');
                var local = colon >= 0 ? key.Substring(colon + 1) : key;
                if (string.Equals(local, name, StringComparison.Ordinal))
                {
                    return pair.Value;
                }
            }

            return null;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = AndroidHost.Density;

        public float ScaledDensity { get; set; } = AndroidHost.Density;

        /// <summary>
        /// Derived here as Density times 160, truncated (2.625 gives 420); in Android DensityDpi is
        /// a field of its own.
        /// </summary>
        public int DensityDpi => (int)(Density * 160);
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px:
                    return value;
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                // Points, inches and millimetres use DensityDpi here, where Android uses the
                // metrics' Xdpi, so results differ when the screen's real dpi is not its density
                // bucket.
                case ComplexUnitType.Pt:
                    return value * metrics.DensityDpi / 72f;
                case ComplexUnitType.In:
                    return value * metrics.DensityDpi;
                case ComplexUnitType.Mm:
                    return value * metrics.DensityDpi / 25.4f;
                default:
                    return 0;
            }
        }
    }
}
