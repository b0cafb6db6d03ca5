/* Stand-in for ZXing.Net.Mobile's Android scanner fragment (not served; ZXing.Net itself is): the
 * fragment shows its overlay while scanning and decodes the camera frames the host feeds it with
 * ZXing.Net's MultiFormatReader, limited to the options' formats and delay; a decoded result goes
 * to Callback. */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public int DelayBetweenAnalyzingFrames { get; set; } = 150;

        public bool? TryHarder { get; set; }

        public bool? PureBarcode { get; set; }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }

    public class ZXingScannerFragment : Android.Support.V4.App.Fragment
    {
        private readonly MultiFormatReader _reader = new MultiFormatReader();
        private DateTime _lastAnalysis = DateTime.MinValue;

        public ZXingScannerFragment()
        {
        }

        protected ZXingScannerFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public MobileBarcodeScanningOptions ScanningOptions { get; set; } = new MobileBarcodeScanningOptions();

        public Action<Result> Callback { get; set; }

        public View CustomOverlayView { get; set; }

        public bool UseCustomView { get; set; }

        /// <summary>Stand-in only: true from resume until Shutdown or pause.</summary>
        public bool IsScanning { get; private set; }

        /// <summary>
        /// The view is a bare frame holding the custom overlay when one is used; ZXing.Net.Mobile's
        /// fragment also puts a camera preview in it, and its default overlay when no custom view
        /// is set.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var frame = new FrameLayout(Activity);
            if (UseCustomView && CustomOverlayView != null)
            {
                if (CustomOverlayView.Parent != null)
                {
                    CustomOverlayView.Parent.RemoveView(CustomOverlayView);
                }

                frame.AddView(CustomOverlayView);
            }

            return frame;
        }

        public override void OnResume()
        {
            base.OnResume();
            StartScanning();
        }

        public override void OnPause()
        {
            Shutdown();
            base.OnPause();
        }

        /// <summary>
        /// Only raises the flag and clears the frame timer; unlike ZXing.Net.Mobile, which opens
        /// the camera and starts its preview here, no camera is touched, and frames arrive only
        /// through AnalyzeFrame.
        /// </summary>
        public void StartScanning()
        {
            IsScanning = true;
            _lastAnalysis = DateTime.MinValue;
        }

        public void StartScanning(Action<Result> callback, MobileBarcodeScanningOptions options = null)
        {
            Callback = callback;
            if (options != null)
            {
                ScanningOptions = options;
            }

            StartScanning();
        }

        public void Shutdown()
        {
            IsScanning = false;
        }

        public void StopScanning()
        {
            Shutdown();
        }

        /// <summary>
        /// Stand-in only: one camera frame as 8-bit grey pixels (row by row). Frames arriving while
        /// not scanning or within the delay are skipped. A decoded code goes to Callback; true then.
        /// </summary>
        public bool AnalyzeFrame(byte[] luminance, int width, int height)
        {
            if (!IsScanning || luminance == null)
            {
                return false;
            }

            var now = DateTime.UtcNow;
            var delay = ScanningOptions?.DelayBetweenAnalyzingFrames ?? 0;
            if ((now - _lastAnalysis).TotalMilliseconds < delay)
            {
                return false;
            }

            _lastAnalysis = now;
            var hints = new Dictionary<DecodeHintType, object>();
            if (ScanningOptions?.PossibleFormats != null && ScanningOptions.PossibleFormats.Count > 0)
            {
                hints[DecodeHintType.POSSIBLE_FORMATS] = new List<BarcodeFormat>(ScanningOptions.PossibleFormats);
            }

            if (ScanningOptions?.TryHarder == true)
            {
                hints[DecodeHintType.TRY_HARDER] = true;
            }

            if (ScanningOptions?.PureBarcode == true)
            {
                hints[DecodeHintType.PURE_BARCODE] = true;
            }

            var source = new RGBLuminanceSource(luminance, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            var result = _reader.decode(new BinaryBitmap(new HybridBinarizer(source)), hints);
            _reader.reset();
            if (result == null)
            {
                return false;
            }

            Callback?.Invoke(result);
            return true;
        }
    }
}
