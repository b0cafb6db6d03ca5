/* Stand-in only (no real Android counterpart): plays Android's activity manager. It creates the
 * app's activity that each started intent names and runs its lifecycle, keeps the back stack
 * (cleared by ClearTask, and by ClearTop from an earlier instance of the started activity up),
 * hands an intent for a singleTop activity that is on top to that instance through OnNewIntent,
 * tears an activity down when it finishes and hands its result to the activity that started it
 * for one. Intents for other apps are only recorded by AndroidHost. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Host
{
    public class ActivityStack : IDisposable
    {
        private readonly Queue<Action> _work = new Queue<Action>();
        private bool _busy;

        public ActivityStack()
        {
            AndroidHost.ActivityStarted += OnActivityStarted;
            AndroidHost.ActivityFinished += OnActivityFinished;
        }

        /// <summary>The live activities, the one on top last.</summary>
        public List<Activity> Activities { get; } = new List<Activity>();

        public Activity Top => Activities.LastOrDefault(a => !a.IsFinishing);

        /// <summary>Starts the app as the launcher does, from its launcher activity.</summary>
        public Activity Launch(Type activityType)
        {
            var intent = new Intent(AndroidHost.Application, activityType).AddFlags(ActivityFlags.NewTask);
            Run(() => Start(intent, null, -1));
            return Top;
        }

        /// <summary>Delivers an intent to the app, as the system does for an NFC tag it read.</summary>
        public void Deliver(Intent intent)
        {
            Run(() => Start(intent, null, -1));
        }

        public void Back()
        {
            Run(() => Top?.OnBackPressed());
        }

        public void Dispose()
        {
            AndroidHost.ActivityStarted -= OnActivityStarted;
            AndroidHost.ActivityFinished -= OnActivityFinished;
        }

        private void OnActivityStarted(object sender, StartedIntent started)
        {
            if (started.Intent.Component?.Type != null && typeof(Activity).IsAssignableFrom(started.Intent.Component.Type))
            {
                Run(() => Start(started.Intent, started.Source as Activity, started.RequestCode));
            }
        }

        private void OnActivityFinished(object sender, Activity activity)
        {
            Run(() => Finish(activity));
        }

        /// <summary>Runs the work in order, one transition after another, as Android's main loop does.</summary>
        private void Run(Action work)
        {
            _work.Enqueue(work);
            if (_busy)
            {
                return;
            }
            _busy = true;
            try
            {
                while (_work.Count > 0)
                {
                    _work.Dequeue()();
                }
            }
            finally
            {
                _busy = false;
            }
        }

        private void Start(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component?.Type ?? throw new ActivityNotFoundException($"No activity handles {intent}");
            // ClearTask clears the whole stack; ClearTop clears it from the last instance of the activity up.
            var clearFrom = (intent.Flags & ActivityFlags.ClearTask) != 0 ? 0
                : (intent.Flags & ActivityFlags.ClearTop) != 0 ? Activities.FindLastIndex(a => a.GetType() == type) : -1;
            foreach (var old in clearFrom < 0 ? new Activity[0] : Activities.Skip(clearFrom).ToArray())
            {
                TearDown(old);
            }
            var previous = Top;
            if (previous?.GetType() == type && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
            {
                previous.PerformPause();
                previous.PerformNewIntent(intent);
                previous.PerformResume();
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.RequestCode = requestCode;
            activity.CallingActivityInstance = caller;
            Activities.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                return;
            }
            previous?.PerformPause();
            previous?.PerformStop();
            activity.PerformStart();
            activity.PerformPostCreate(null);
            activity.PerformResume();
        }

        private void Finish(Activity activity)
        {
            if (!Activities.Contains(activity))
            {
                return;
            }
            var wasTop = Activities.Last() == activity;
            TearDown(activity);
            if (activity.RequestCode >= 0 && activity.CallingActivityInstance != null)
            {
                activity.CallingActivityInstance.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            }
            if (wasTop && Top != null)
            {
                Top.PerformRestart();
                Top.PerformStart();
                Top.PerformResume();
            }
        }

        private void TearDown(Activity activity)
        {
            Activities.Remove(activity);
            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
        }
    }
}
