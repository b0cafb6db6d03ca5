/*
 * Stand-ins for the portable parts of the MvvmCross 5 plugins Color, Email, PhoneCall,
 * PictureChooser, WebBrowser, Json and Visibility (not served here). Each loader asks for its
 * platform adaption ({namespace}.Droid.Plugin), which the Android part supplies.
 */
using System;
using System.Globalization;
using System.IO;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Plugins;
using MvvmCross.Platform.UI;

namespace MvvmCross.Plugins.Color
{
    public interface IMvxNativeColor
    {
        object ToNative(MvxColor mvxColor);
    }

    /// <summary>Converts a value to an MvxColor, then to the platform's colour where one is registered.</summary>
    public abstract class MvxColorValueConverter<T> : MvxValueConverter<T>
    {
        protected abstract MvxColor Convert(T value, object parameter, CultureInfo culture);

        /// <summary>
        /// When no IMvxNativeColor is registered, or the converted colour is null, this stub
        /// returns the MvxColor itself. MvvmCross's colour converter instead always hands the
        /// colour to the resolved native colour converter, so it fails when none is registered.
        /// </summary>
        protected override object Convert(T value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = Convert(value, parameter, culture);
            return color != null && Mvx.TryResolve<IMvxNativeColor>(out var native) ? native.ToNative(color) : color;
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded() => Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
    }
}

namespace MvvmCross.Plugins.Email
{
    public interface IMvxComposeEmailTask
    {
        void ComposeEmail(string to, string cc = null, string subject = null, string body = null, bool isHtml = false, string dialogTitle = null);
    }

    public interface IMvxComposeEmailTaskEx : IMvxComposeEmailTask
    {
        bool CanSendEmail { get; }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded() => Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
    }
}

namespace MvvmCross.Plugins.PhoneCall
{
    public interface IMvxPhoneCallTask
    {
        void MakePhoneCall(string name, string number);
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded() => Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
    }
}

namespace MvvmCross.Plugins.PictureChooser
{
    public interface IMvxPictureChooserTask
    {
        void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
        void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
        void ContinueFileOpenPicker(object args);
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded() => Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
    }
}

namespace MvvmCross.Plugins.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded() => Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
    }
}

namespace MvvmCross.Plugins.Json
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        /// <summary>
        /// This stub's loader registers nothing. The MvvmCross Json plugin's loader registers its
        /// JSON converter with the IoC container, so code that resolves that converter gets nothing
        /// from this stub.
        /// </summary>
        public void EnsureLoaded()
        {
        }
    }
}

namespace MvvmCross.Plugins.Visibility
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded() => Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
    }
}
