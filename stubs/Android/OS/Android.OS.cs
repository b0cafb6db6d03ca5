/* Stand-in for Mono.Android's Android.OS (the host, not rebuilt): Bundle as a key/value store,
 * Build.VERSION.SdkInt from the host, Handler posting to the host's UI thread, IParcelable. */
using System;
using System.Collections.Generic;
using Android.Host;
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => AndroidHost.SdkInt;

            public static string Release => ((int)AndroidHost.SdkInt).ToString();
        }
    }

    public interface IParcelable : IJavaObject
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                foreach (var pair in other._values)
                {
                    _values[pair.Key] = pair.Value;
                }
            }
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(_values.Keys);
        }

        public int Size()
        {
            return _values.Count;
        }

        public bool IsEmpty => _values.Count == 0;

        public bool ContainsKey(string key)
        {
            return key != null && _values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            _values.Remove(key);
        }

        public void Clear()
        {
            _values.Clear();
        }

        /// <summary>The raw value under a key, or null.</summary>
        public object Get(string key)
        {
            return key != null && _values.TryGetValue(key, out var value) ? value : null;
        }

        internal void PutValue(string key, object value)
        {
            _values[key] = value;
        }

        public string GetString(string key) => Get(key) as string;

        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
    }

    /// <summary>Posts run on the host's UI thread (AndroidHost.UiThread); delays are honoured with a timer.</summary>
    public class Handler : Java.Lang.Object
    {
        public bool Post(Action action)
        {
            AndroidHost.RunOnUiThread(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable)
        {
            return Post(runnable.Run);
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
            {
                return Post(action);
            }

            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis))
                .ContinueWith(_ => AndroidHost.RunOnUiThread(action));
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis)
        {
            return PostDelayed(runnable.Run, delayMillis);
        }
    }
}

namespace Android.OS.Environment
{
    /// <summary>
    /// Stand-in only. The project names Android.OS.Environment only in a using alias of a file
    /// that never uses it, while another file uses System.Environment next to `using Android.OS`;
    /// making it a namespace (not a class) keeps both files compiling. External storage lives
    /// under the temporary folder of this machine.
    /// </summary>
    public static class ExternalStorage
    {
        public static string Root => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-external-storage");
    }
}
