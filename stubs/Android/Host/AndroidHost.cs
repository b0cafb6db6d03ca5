/* Stand-in only (no real Android counterpart): the seams through which a host driver plays the
 * Android system for the classes of this stand-in. It holds the hooks that a later step fills
 * (layout and menu inflation, resource lookups, the UI thread) and the records that the driver
 * reads back (started intents, finishing activities, shown dialogs, toasts, snackbars, log lines). */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Host
{
    /// <summary>One StartActivity/StartActivityForResult call as the system saw it.</summary>
    public class StartedIntent
    {
        public StartedIntent(Context source, Intent intent, int requestCode)
        {
            Source = source;
            Intent = intent;
            RequestCode = requestCode;
        }

        public Context Source { get; }

        public Intent Intent { get; }

        /// <summary>-1 for StartActivity.</summary>
        public int RequestCode { get; }
    }

    public static class AndroidHost
    {
        private static readonly object Gate = new object();
        private static Application _application;

        // ---- hooks a later step fills ----

        /// <summary>
        /// Builds the view tree of a layout resource: (context, layoutResId, root, attachToRoot) ->
        /// the inflated view (the root when attached). Used by LayoutInflater.Inflate, and so by
        /// Activity.SetContentView(int), DroidResources and everything else that inflates. When
        /// unset, inflating throws, as a missing layout does.
        /// </summary>
        public static Func<Context, int, ViewGroup, bool, View> LayoutInflater { get; set; }

        /// <summary>Fills a menu from a menu resource: (context, menuResId, menu). Used by MenuInflater.Inflate.</summary>
        public static Action<Context, int, IMenu> MenuInflater { get; set; }

        /// <summary>Resolves a layout's name (e.g. "dialog_switchright") to its resource id.</summary>
        public static Func<string, int> LayoutIdByName { get; set; }

        /// <summary>String resources by id (Context.GetString, Resources.GetString).</summary>
        public static Func<int, string> StringResource { get; set; }

        /// <summary>Resolves a text as written in the manifest (e.g. "@string/x") to what it shows.</summary>
        public static Func<string, string> ResourceText { get; set; }

        /// <summary>Colour resources by id, as ARGB ints (Resources.GetColor, ContextCompat.GetColor).</summary>
        public static Func<int, int?> ColorResource { get; set; }

        /// <summary>
        /// Runs an action on the UI thread (Activity.RunOnUiThread, View.Post, Handler.Post). When
        /// unset the action runs at once on the calling thread.
        /// </summary>
        public static Action<Action> UiThread { get; set; }

        // ---- device facts the driver may change ----

        /// <summary>Features PackageManager.HasSystemFeature answers yes to.</summary>
        public static HashSet<string> SystemFeatures { get; } = new HashSet<string>
        {
            "android.hardware.camera",
            "android.hardware.nfc",
            "android.hardware.bluetooth_le",
            "android.hardware.location.gps"
        };

        /// <summary>The answer of GoogleApiAvailability.IsGooglePlayServicesAvailable (0 = success).</summary>
        public static int GooglePlayServicesStatus { get; set; }

        /// <summary>Build.VERSION.SdkInt.</summary>
        public static Android.OS.BuildVersionCodes SdkInt { get; set; } = Android.OS.BuildVersionCodes.O;

        /// <summary>Pixels per dip (DisplayMetrics.Density).</summary>
        public static float Density { get; set; } = 2f;

        public static int ScreenWidthPixels { get; set; } = 1080;

        public static int ScreenHeightPixels { get; set; } = 1920;

        /// <summary>
        /// The package's version name (PackageManager.GetPackageInfo); by default the version of
        /// the program that runs the host (the entry assembly).
        /// </summary>
        public static string VersionName { get; set; } =
            System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";

        public static int VersionCode { get; set; } = 1;

        /// <summary>The process's application object (Context.ApplicationContext).</summary>
        public static Application Application
        {
            get
            {
                lock (Gate)
                {
                    return _application ?? (_application = new Application());
                }
            }
            set
            {
                lock (Gate)
                {
                    _application = value;
                }
            }
        }

        // ---- what the driver reads back ----

        public static List<StartedIntent> StartedIntents { get; } = new List<StartedIntent>();

        /// <summary>Raised for every StartActivity/StartActivityForResult, after it is recorded.</summary>
        public static event EventHandler<StartedIntent> ActivityStarted;

        /// <summary>Raised when an activity calls Finish (its result is in ResultCode/ResultData).</summary>
        public static event EventHandler<Activity> ActivityFinished;

        /// <summary>Dialogs currently showing, oldest first.</summary>
        public static List<Dialog> ShowingDialogs { get; } = new List<Dialog>();

        /// <summary>Every toast text shown, oldest first.</summary>
        public static List<string> Toasts { get; } = new List<string>();

        /// <summary>Snackbar texts currently shown.</summary>
        public static List<string> Snackbars { get; } = new List<string>();

        /// <summary>Log lines "P/tag: message" (Android.Util.Log), oldest first.</summary>
        public static List<string> LogLines { get; } = new List<string>();

        public static event EventHandler<string> Logged;

        // ---- used by the stand-in classes ----

        public static void RunOnUiThread(Action action)
        {
            if (action == null)
            {
                return;
            }

            var ui = UiThread;
            if (ui != null)
            {
                ui(action);
            }
            else
            {
                action();
            }
        }

        internal static void RecordStart(Context source, Intent intent, int requestCode)
        {
            var started = new StartedIntent(source, intent, requestCode);
            lock (Gate)
            {
                StartedIntents.Add(started);
            }

            ActivityStarted?.Invoke(source, started);
        }

        internal static void RecordFinish(Activity activity)
        {
            ActivityFinished?.Invoke(activity, activity);
        }

        internal static void RecordDialog(Dialog dialog, bool showing)
        {
            lock (Gate)
            {
                ShowingDialogs.Remove(dialog);
                if (showing)
                {
                    ShowingDialogs.Add(dialog);
                }
            }
        }

        internal static void RecordToast(string text)
        {
            lock (Gate)
            {
                Toasts.Add(text);
            }
        }

        internal static void RecordSnackbar(string text, bool showing)
        {
            lock (Gate)
            {
                Snackbars.Remove(text);
                if (showing)
                {
                    Snackbars.Add(text);
                }
            }
        }

        internal static void RecordLog(string line)
        {
            lock (Gate)
            {
                LogLines.Add(line);
            }

            Logged?.Invoke(null, line);
        }

        internal static View Inflate(Context context, int layoutResId, ViewGroup root, bool attachToRoot)
        {
            var inflater = LayoutInflater;
            if (inflater == null)
            {
                throw new InvalidOperationException(
                    $"No layout inflater is installed (AndroidHost.LayoutInflater); cannot inflate layout {layoutResId}.");
            }

            return inflater(context, layoutResId, root, attachToRoot);
        }
    }
}
