/* Stand-in for Mono.Android's Android.App Activity and Application (the host, not rebuilt). An
 * activity keeps its intent, title, window, content view tree, options menu, result and lifecycle
 * state. Its lifecycle methods are the usual virtual hooks; the public Perform* methods are how a
 * host driver plays the system (create, start, resume, pause, stop, destroy, new intent, result,
 * menu, back). Starting an activity is recorded with the host (AndroidHost.StartedIntents). */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.View.Menu;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>Stand-in only: where an activity is in its lifecycle.</summary>
    public enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The process's application context.</summary>
        public static Context Context => AndroidHost.Application;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextThemeWrapper
    {
        private Window _window;
        private FrameLayout _contentParent;
        private string _title;
        private IMenu _optionsMenu;
        private bool _menuInvalidated = true;
        private bool _menuShown = true;

        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Intent Intent { get; set; } = new Intent();

        public Application Application => AndroidHost.Application;

        public Window Window
        {
            get
            {
                if (_window == null)
                {
                    _window = new Window(this);
                    _contentParent = new FrameLayout(this) { Id = Android.Resource.Id.Content };
                    _window.DecorView = _contentParent;
                }

                return _window;
            }
        }

        /// <summary>Stand-in only: the lifecycle state the host driver has brought the activity to.</summary>
        public ActivityState State { get; private set; } = ActivityState.Initialized;

        public bool IsFinishing { get; private set; }

        /// <summary>Stand-in only: the result set with SetResult (Canceled by default).</summary>
        public Result ResultCode { get; private set; } = Result.Canceled;

        /// <summary>Stand-in only: the data set with SetResult.</summary>
        public Intent ResultData { get; private set; }

        /// <summary>Stand-in only: the request code this activity was started with (-1 without result).</summary>
        public int RequestCode { get; set; } = -1;

        /// <summary>Stand-in only: the activity that started this one for a result.</summary>
        public Activity CallingActivityInstance { get; set; }

        /// <summary>Stand-in only: the content root (the view given to or inflated by SetContentView).</summary>
        public View ContentView => _contentParent != null && _contentParent.ChildCount > 0 ? _contentParent.GetChildAt(0) : null;

        /// <summary>Before a title is set, the activity's ActivityAttribute.Label, a "@string/x" resolved by AndroidHost.ResourceText.</summary>
        public string Title
        {
            get => _title ?? (System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ActivityAttribute>(GetType(), false)?.Label is string label
                && AndroidHost.ResourceText != null ? AndroidHost.ResourceText(label) : null);
            set
            {
                _title = value;
                OnTitleChanged(value == null ? null : new Java.Lang.String(value), TitleColor);
            }
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => Title == null ? null : new Java.Lang.String(Title);
            set => Title = value?.ToString();
        }

        public Color TitleColor { get; set; } = Color.Black;

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        // ---- content ----

        public virtual void SetContentView(int layoutResID)
        {
            SetContentViewCore(layoutResID);
        }

        public virtual void SetContentView(View view)
        {
            SetContentViewCore(view, null);
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            SetContentViewCore(view, @params);
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            var unused = Window;
            _contentParent.AddView(view, @params);
        }

        /// <summary>Inflates the layout into the content frame (through the host's layout inflater).</summary>
        internal void SetContentViewCore(int layoutResID)
        {
            var unused = Window;
            _contentParent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, _contentParent, true);
            OnContentChanged();
        }

        internal void SetContentViewCore(View view, ViewGroup.LayoutParams @params)
        {
            var unused = Window;
            _contentParent.RemoveAllViews();
            if (view != null)
            {
                if (view.Parent != null)
                {
                    view.Parent.RemoveView(view);
                }

                _contentParent.AddView(view, @params ?? view.LayoutParameters
                    ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            }

            OnContentChanged();
        }

        public virtual void OnContentChanged()
        {
        }

        public View FindViewById(int id)
        {
            var unused = Window;
            return _contentParent.FindViewById(id);
        }

        public T FindViewById<T>(int id)
            where T : View
        {
            return FindViewById(id) as T;
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return Window.RequestFeature(featureId);
        }

        public void RunOnUiThread(Action action)
        {
            AndroidHost.RunOnUiThread(action);
        }

        public void RunOnUiThread(Java.Lang.IRunnable action)
        {
            AndroidHost.RunOnUiThread(action.Run);
        }

        // ---- starting, results, finishing ----

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            AndroidHost.RecordStart(this, intent, requestCode);
        }

        public void StartActivityForResult(Type activityType, int requestCode)
        {
            StartActivityForResult(new Intent(this, activityType), requestCode);
        }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
            ResultData = null;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>Marks the activity finishing and tells the host (AndroidHost.ActivityFinished), which tears it down.</summary>
        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }

            IsFinishing = true;
            AndroidHost.RecordFinish(this);
        }

        // ---- lifecycle hooks ----

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnTitleChanged(Java.Lang.ICharSequence title, Color color)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
        {
            return null;
        }

        // ---- options menu ----

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        /// <summary>Marks the options menu for rebuilding; the next PerformPrepareOptionsMenu builds it again.</summary>
        public virtual void InvalidateOptionsMenu()
        {
            _menuInvalidated = true;
        }

        /// <summary>
        /// Stand-in only: what the system does before showing the action bar's menu: creates the menu
        /// (OnCreateOptionsMenu) when new or invalidated, then prepares it (OnPrepareOptionsMenu).
        /// Null when OnCreateOptionsMenu or OnPrepareOptionsMenu returned false.
        /// </summary>
        public IMenu PerformPrepareOptionsMenu()
        {
            if (_optionsMenu == null || _menuInvalidated)
            {
                _menuInvalidated = false;
                _optionsMenu = new MenuBuilder(this);
                _menuShown = OnCreateOptionsMenu(_optionsMenu);
            }

            if (!_menuShown)
            {
                return null;
            }

            return OnPrepareOptionsMenu(_optionsMenu) ? _optionsMenu : null;
        }

        /// <summary>
        /// Stand-in only: a tap on a menu item (or on the home/up button with Android.Resource.Id.Home).
        /// A hidden or disabled item is not tapped.
        /// </summary>
        public bool PerformOptionsItemSelected(int itemId)
        {
            var item = _optionsMenu?.FindItem(itemId);
            if (item == null)
            {
                if (itemId != Android.Resource.Id.Home)
                {
                    return false;
                }

                item = new MenuBuilder(this).Add(0, itemId, 0, "Up");
            }
            else if (!item.IsVisible || !item.IsEnabled)
            {
                return false;
            }

            return OnOptionsItemSelected(item);
        }

        // ---- what the host driver calls ----

        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = ActivityState.Created;
        }

        public void PerformStart()
        {
            OnStart();
            State = ActivityState.Started;
        }

        public void PerformPostCreate(Bundle savedInstanceState)
        {
            OnPostCreate(savedInstanceState);
        }

        public void PerformRestart()
        {
            OnRestart();
        }

        /// <summary>Resumes, makes the window active, attaches and lays out the content on the first resume.</summary>
        public void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            Window.IsActive = true;
            if (!_contentParent.IsAttachedToWindow)
            {
                _contentParent.DispatchAttachedToWindow();
            }

            _contentParent.Measure(
                View.MeasureSpec.MakeMeasureSpec(AndroidHost.ScreenWidthPixels, MeasureSpecMode.Exactly),
                View.MeasureSpec.MakeMeasureSpec(AndroidHost.ScreenHeightPixels, MeasureSpecMode.Exactly));
            _contentParent.Layout(0, 0, AndroidHost.ScreenWidthPixels, AndroidHost.ScreenHeightPixels);
            OnPostResume();
        }

        public void PerformPause()
        {
            Window.IsActive = false;
            OnPause();
            State = ActivityState.Paused;
        }

        public void PerformStop()
        {
            OnStop();
            State = ActivityState.Stopped;
        }

        public void PerformDestroy()
        {
            OnDestroy();
            State = ActivityState.Destroyed;
            _contentParent?.DispatchDetachedFromWindow();
        }

        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }
}
