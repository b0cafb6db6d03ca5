/* Stand-in for Mono.Android's Android.Content.PM and Android.Content.Res (the host, not rebuilt):
 * the manifest enums the activity attributes name, Permission, PackageManager (features from the
 * host), Resources (strings and colours from the host's resource hooks), Configuration. */
using System;
using Android.Host;
using Android.Util;

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        FullSensor = 10,
        Locked = 14
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Touchscreen = 0x8,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Navigation = 0x40,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        LayoutDirection = 0x2000,
        FontScale = 0x40000000
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureNfc = "android.hardware.nfc";
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureCameraAny = "android.hardware.camera.any";
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureLocationGps = "android.hardware.location.gps";
        public const string FeatureTelephony = "android.hardware.telephony";

        public bool HasSystemFeature(string name)
        {
            return AndroidHost.SystemFeatures.Contains(name);
        }

        /// <summary>The app's own package: its version from the host (AndroidHost.VersionName/VersionCode).</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any package name is answered and the flags are ignored, whereas Android throws
            // NameNotFoundException for a package that is not installed.
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = AndroidHost.VersionName,
                VersionCode = AndroidHost.VersionCode
            };
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Services = 4,
        MetaData = 128,
        Permissions = 4096
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        private readonly DisplayMetrics _metrics = new DisplayMetrics();
        private readonly Configuration _configuration = new Configuration();

        public DisplayMetrics DisplayMetrics => _metrics;

        public Configuration Configuration => _configuration;

        public string GetString(int id)
        {
            var text = AndroidHost.StringResource?.Invoke(id);
            if (text == null)
            {
                throw new NotFoundException($"String resource ID #0x{id:x}");
            }

            return text;
        }

        public Android.Graphics.Color GetColor(int id)
        {
            return new Android.Graphics.Color(GetColorArgb(id));
        }

        public Android.Graphics.Color GetColor(int id, Theme theme)
        {
            // The theme is ignored here, so a colour is looked up the same way with or without
            // one.
            return GetColor(id);
        }

        internal int GetColorArgb(int id)
        {
            var argb = AndroidHost.ColorResource?.Invoke(id);
            if (argb == null)
            {
                throw new NotFoundException($"Colour resource ID #0x{id:x}");
            }

            return argb.Value;
        }

        /// <summary>A drawable standing for the resource; it keeps the resource id.</summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme = null)
        {
            // Any id gives a drawable with no bitmap here, whereas Android throws
            // NotFoundException for an id that names no drawable.
            return new Android.Graphics.Drawables.BitmapDrawable(this, (Android.Graphics.Bitmap)null) { ResourceId = id };
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
            public Theme(Resources resources)
            {
                Resources = resources;
            }

            public Resources Resources { get; }
        }
    }
}
