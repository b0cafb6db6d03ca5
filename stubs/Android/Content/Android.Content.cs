/* Stand-in for Mono.Android's Android.Content (the host, not rebuilt): Context (starting an activity
 * records the intent with the host), ContextWrapper, Intent with its extras, ComponentName, the
 * dialog interfaces, and ActivityNotFoundException. */
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        private Resources _resources;
        private PackageManager _packageManager;
        private Resources.Theme _theme;

        protected Context()
        {
        }

        protected Context(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public virtual Resources Resources => _resources ?? (_resources = new Resources());

        public virtual PackageManager PackageManager => _packageManager ?? (_packageManager = new PackageManager());

        public virtual Context ApplicationContext => AndroidHost.Application;

        public virtual Resources.Theme Theme => _theme ?? (_theme = new Resources.Theme(Resources));

        /// <summary>
        /// This stub gives one fixed name for every context, whereas on Android it is the installed
        /// app's package name.
        /// </summary>
        public virtual string PackageName => "setupcompanion.droid";

        /// <summary>Recorded with the host (AndroidHost.StartedIntents); the host driver starts the activity.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            // Nothing is resolved here, so this never throws ActivityNotFoundException as Android
            // does when no activity matches; the intent is only recorded with the host.
            AndroidHost.RecordStart(this, intent, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context baseContext)
        {
            // The base context is only stored: unlike Android's ContextWrapper, no call is passed
            // on to it, so Resources, PackageManager and the rest come from this object itself.
            BaseContext = baseContext;
        }

        public ContextWrapper(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Context BaseContext { get; private set; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x08000000,
        ClearTop = 0x04000000,
        ForwardResult = 0x02000000,
        ExcludeFromRecents = 0x00800000,
        BroughtToFront = 0x00400000,
        ClearWhenTaskReset = 0x00080000,
        NoAnimation = 0x00010000,
        ClearTask = 0x00008000,
        ReorderToFront = 0x00020000,
        GrantReadUriPermission = 0x00000001,
        GrantWriteUriPermission = 0x00000002
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(Context context, Type type)
            : this(context?.PackageName, type.FullName)
        {
            Type = type;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        /// <summary>Stand-in only: the activity class itself, for the host driver to create.</summary>
        public Type Type { get; }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        private readonly List<string> _categories = new List<string>();
        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Component = other.Component;
            Flags = other.Flags;
            _categories.AddRange(other._categories);
            if (other._extras != null)
            {
                _extras = new Bundle(other._extras);
            }
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        /// <summary>The MIME type.</summary>
        public string Type { get; set; }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories => _categories;

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        private Intent Put(string name, object value)
        {
            (_extras ?? (_extras = new Bundle())).PutValue(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, double value) => Put(name, value);

        public Intent PutExtra(string name, float value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, Bundle value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);

        private object GetExtra(string name) => _extras?.Get(name);

        public string GetStringExtra(string name) => GetExtra(name) as string;

        public int GetIntExtra(string name, int defaultValue) => GetExtra(name) is int v ? v : defaultValue;

        public IParcelable[] GetParcelableArrayExtra(string name) => GetExtra(name) as IParcelable[];

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Component != null) parts.Add("cmp=" + Component.ClassName);
            if (Flags != 0) parts.Add("flg=" + Flags);
            if (_extras != null && !_extras.IsEmpty) parts.Add("extras=[" + string.Join(",", _extras.KeySet()) + "]");
            // This differs from Android's format, which lists categories, prints flg in
            // hexadecimal, gives cmp as package/class and shows only "(has extras)" instead of the
            // keys.
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException()
        {
        }

        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    public interface IDialogInterface : IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    /// <summary>The constants of the dialog interface (used with `using static`).</summary>
    public static class DialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>The button (DialogButtonType as int) or the index of the chosen item.</summary>
        public int Which { get; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _value;

        private Uri(string value)
        {
            // Android's Uri.parse throws NullPointerException on null, whereas here null is kept
            // as an empty value.
            _value = value ?? string.Empty;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath);
        }

        public string Scheme
        {
            get
            {
                // The scheme is everything before the first colon anywhere in the string, whereas
                // Android stops looking at the first '/', '?' or '#', so "a/b:c" gives "a/b" here
                // but no scheme there.
                var colon = _value.IndexOf(':');
                return colon > 0 ? _value.Substring(0, colon) : null;
            }
        }

        /// <summary>
        /// For a string that is not an absolute URI, Host and Path give null here, and Path keeps
        /// the percent-escapes of System.Uri.AbsolutePath, whereas Android's getPath decodes them.
        /// </summary>
        public string Host => System.Uri.TryCreate(_value, UriKind.Absolute, out var u) ? u.Host : null;

        public string Path => System.Uri.TryCreate(_value, UriKind.Absolute, out var u) ? u.AbsolutePath : null;

        public override string ToString()
        {
            return _value;
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public float Accuracy { get; set; }

        public long Time { get; set; }
    }
}
