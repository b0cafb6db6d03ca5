/*
 * Stand-ins for the Android parts of the MvvmCross plugins (Email, WebBrowser, PhoneCall,
 * PictureChooser, Color, Visibility), Cheesebaron's SMS plugin and Plugin.BLE's loader (not served
 * here). The tasks start the intents Android would; the host records them. The camera and the
 * gallery answer through the activity result, whose data names the picture file.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Droid.Views;
using MvvmCross.Platform.Plugins;
using MvvmCross.Platform.UI;
using Uri = Android.Net.Uri;

namespace MvvmCross.Plugins.Email.Droid
{
    public class MvxComposeEmailTask : MvxAndroidTask, IMvxComposeEmailTaskEx
    {
        public bool CanSendEmail => true;

        public void ComposeEmail(string to, string cc = null, string subject = null, string body = null, bool isHtml = false, string dialogTitle = null)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType(isHtml ? "text/html" : "text/plain");
            intent.PutExtra(Intent.ExtraEmail, new[] { to });
            if (!string.IsNullOrEmpty(cc))
            {
                intent.PutExtra(Intent.ExtraCc, new[] { cc });
            }
            intent.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);
            intent.PutExtra(Intent.ExtraText, body ?? string.Empty);
            StartActivity(Intent.CreateChooser(intent, dialogTitle ?? string.Empty));
        }
    }

    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            var task = new MvxComposeEmailTask();
            Mvx.RegisterSingleton<IMvxComposeEmailTask>(task);
            Mvx.RegisterSingleton<IMvxComposeEmailTaskEx>(task);
        }
    }
}

namespace MvvmCross.Plugins.WebBrowser.Droid
{
    public class MvxWebBrowserTask : MvxAndroidTask, IMvxWebBrowserTask
    {
        public void ShowWebPage(string url) => StartActivity(new Intent(Intent.ActionView, Uri.Parse(url)));
    }

    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxWebBrowserTask>(new MvxWebBrowserTask());
    }
}

namespace MvvmCross.Plugins.PhoneCall.Droid
{
    public class MvxPhoneCallTask : MvxAndroidTask, IMvxPhoneCallTask
    {
        public void MakePhoneCall(string name, string number) => StartActivity(new Intent(Intent.ActionDial, Uri.Parse("tel:" + number)));
    }

    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxPhoneCallTask>(new MvxPhoneCallTask());
    }
}

namespace Cheesebaron.MvxPlugins.SMS.Droid
{
    public class SmsTask : MvxAndroidTask, ISmsTask
    {
        public void SendSMS(string body, string phoneNumber)
        {
            var intent = new Intent(Intent.ActionSendto, Uri.Parse("smsto:" + phoneNumber));
            intent.PutExtra("sms_body", body);
            StartActivity(intent);
        }
    }

    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<ISmsTask>(new SmsTask());
    }
}

namespace MvvmCross.Plugins.PictureChooser.Droid
{
    public class MvxPictureChooserTask : MvxAndroidTask, IMvxPictureChooserTask
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        private const int PickRequestCode = 30001;
        private const int CaptureRequestCode = 30002;
        private Action<Stream> _pictureAvailable;
        private Action _assumeCancelled;

        /// <summary>
        /// maxPixelDimension and percentQuality are ignored here, and the stream is the picked file
        /// as it is; the MvvmCross plugin scales the picture down to that size and re-encodes it at
        /// that quality.
        /// </summary>
        public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
        {
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("image/*");
            Start(PickRequestCode, intent, pictureAvailable, assumeCancelled);
        }

        public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
        {
            Start(CaptureRequestCode, new Intent(ActionImageCapture), pictureAvailable, assumeCancelled);
        }

        public void ContinueFileOpenPicker(object args)
        {
        }

        private void Start(int requestCode, Intent intent, Action<Stream> pictureAvailable, Action assumeCancelled)
        {
            _pictureAvailable = pictureAvailable;
            _assumeCancelled = assumeCancelled;
            StartActivityForResult(requestCode, intent);
        }

        protected override void ProcessMvxIntentResult(MvxIntentResultEventArgs result)
        {
            if (result.RequestCode == PickRequestCode || result.RequestCode == CaptureRequestCode)
            {
                var path = result.Data?.Data?.Path;
                if (result.ResultCode == Result.Ok && path != null && File.Exists(path))
                {
                    _pictureAvailable?.Invoke(File.OpenRead(path));
                }
                else
                {
                    _assumeCancelled?.Invoke();
                }
            }
            base.ProcessMvxIntentResult(result);
        }
    }

    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxPictureChooserTask>(new MvxPictureChooserTask());
    }
}

namespace MvvmCross.Plugins.Color.Droid
{
    public class MvxAndroidColor : IMvxNativeColor
    {
        public object ToNative(MvxColor mvxColor) => new Android.Graphics.Color(mvxColor.R, mvxColor.G, mvxColor.B, mvxColor.A);
    }

    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxNativeColor>(new MvxAndroidColor());
    }
}

namespace MvvmCross.Plugins.Visibility.Droid
{
    /// <summary>Its converters (Visibility, InvertedVisibility) are applied by the binding inflater.</summary>
    public class Plugin : IMvxPlugin
    {
        /// <summary>
        /// This stub registers nothing, while the MvvmCross Android Visibility plugin registers its
        /// native visibility service when it loads.
        /// </summary>
        public void Load()
        {
        }
    }
}

namespace MvvmCross.Plugins.BLE.Droid
{
    /// <summary>Plugin.BLE's Android loader: registers the simulated adapter, with its simulated VMT boxes
    /// (stubs/Plugins/BLE), as the IAdapter that VMTService is constructed with.</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.LazyConstructAndRegisterSingleton<global::Plugin.BLE.Abstractions.Contracts.IAdapter, global::Plugin.BLE.Simulated.SimulatedAdapter>();
    }
}
