/* Stand-in for HockeyApp's Android part (not served; the portable MetricsManager is in Plugins):
 * crash reporting registration, the feedback screen (started as an intent, so the host records it)
 * and usage tracking. Registrations and usage are kept for the host driver to read. */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace HockeyApp.Android
{
    public abstract class CrashManagerListener : Java.Lang.Object
    {
        public virtual bool ShouldAutoUploadCrashes()
        {
            return false;
        }

        public virtual string Description => null;
    }

    public static class CrashManager
    {
        /// <summary>Stand-in only: the app ids registered, in order.</summary>
        public static List<string> Registrations { get; } = new List<string>();

        public static CrashManagerListener Listener { get; private set; }

        public static void Register(Context context, string appIdentifier)
        {
            Register(context, appIdentifier, null);
        }

        public static void Register(Context context, string appIdentifier, CrashManagerListener listener)
        {
            Registrations.Add(appIdentifier);
            Listener = listener;
        }
    }

    /// <summary>The feedback screen the feedback manager starts.</summary>
    public class FeedbackActivity : Activity
    {
    }

    public static class FeedbackManager
    {
        public static string AppIdentifier { get; private set; }

        public static void Register(Context context, string appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }

        /// <summary>Starts FeedbackActivity (recorded with the host as a started intent).</summary>
        public static void ShowFeedbackActivity(Context context)
        {
            if (AppIdentifier == null)
            {
                throw new InvalidOperationException("FeedbackManager.Register must be called first.");
            }

            context.StartActivity(new Intent(context, typeof(FeedbackActivity)));
        }
    }

    public static class Tracking
    {
        private static readonly Dictionary<string, DateTime> Started = new Dictionary<string, DateTime>();

        /// <summary>Stand-in only: total foreground time per activity class.</summary>
        public static Dictionary<string, TimeSpan> Usage { get; } = new Dictionary<string, TimeSpan>();

        public static void StartUsage(Activity activity)
        {
            lock (Started)
            {
                Started[activity.GetType().Name] = DateTime.UtcNow;
            }
        }

        public static void StopUsage(Activity activity)
        {
            lock (Started)
            {
                var name = activity.GetType().Name;
                if (!Started.TryGetValue(name, out var start))
                {
                    return;
                }

                Started.Remove(name);
                Usage.TryGetValue(name, out var total);
                Usage[name] = total + (DateTime.UtcNow - start);
            }
        }
    }
}
