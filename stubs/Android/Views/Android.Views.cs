/* Stand-in for Mono.Android's Android.Views (the host, not rebuilt), apart from View/ViewGroup:
 * menus (IMenu, IMenuItem, MenuInflater through the host's menu hook), LayoutInflater through the
 * host's layout hook, Window (flags, attributes, status bar colour, transitions, active state),
 * ContextThemeWrapper, KeyEvent and the enums the project names; and Android.Views.InputMethods. */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;

namespace Android.Views
{
    /// <summary>
    /// Menus and layouts are built by passing the resource id to the host's hooks instead of
    /// parsing resources. Window only stores the flags, features, colours, transitions and
    /// drawables it is given, so nothing set on it changes what is shown.
    /// </summary>
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context baseContext, int themeResId)
            : base(baseContext)
        {
            ThemeResId = themeResId;
        }

        public ContextThemeWrapper(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public int ThemeResId { get; private set; }
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        int GroupId { get; }

        int Order { get; }

        Java.Lang.ICharSequence TitleFormatted { get; }

        Drawable Icon { get; }

        bool IsVisible { get; }

        bool IsEnabled { get; }

        bool IsCheckable { get; }

        bool IsChecked { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetTitle(int titleRes);

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetIcon(Drawable icon);

        IMenuItem SetVisible(bool visible);

        IMenuItem SetEnabled(bool enabled);

        IMenuItem SetCheckable(bool checkable);

        IMenuItem SetChecked(bool isChecked);

        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenu : IJavaObject
    {
        bool HasVisibleItems { get; }

        IMenuItem Add(string title);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        int Size();

        void RemoveItem(int id);

        void Clear();
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Fills the menu through AndroidHost.MenuInflater; throws when none is installed.</summary>
        public virtual void Inflate(int menuRes, IMenu menu)
        {
            var hook = AndroidHost.MenuInflater;
            if (hook == null)
            {
                throw new InvalidOperationException(
                    $"No menu inflater is installed (AndroidHost.MenuInflater); cannot inflate menu {menuRes}.");
            }

            hook(Context, menuRes, menu);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Each call makes a new inflater, unlike Android, where From returns the inflater the
        /// context supplies as a system service.
        /// </summary>
        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public static LayoutInflater FromContext(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>Builds the layout through AndroidHost.LayoutInflater; throws when none is installed.</summary>
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return AndroidHost.Inflate(Context, resource, root, attachToRoot);
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        AllowLockWhileScreenOn = 0x1,
        DimBehind = 0x2,
        NotFocusable = 0x8,
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        Secure = 0x2000,
        TranslucentStatus = 0x4000000,
        TranslucentNavigation = 0x8000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        Progress = 2,
        LeftIcon = 3,
        RightIcon = 4,
        IndeterminateProgress = 5,
        ContextMenu = 6,
        CustomTitle = 7,
        ActionBar = 8,
        ActionBarOverlay = 9,
        ActionModeOverlay = 10,
        ContentTransitions = 12,
        ActivityTransitions = 13
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustUnspecified = 0,
        AdjustResize = 0x10,
        AdjustPan = 0x20,
        AdjustNothing = 0x30
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        FillHorizontal = 7,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams()
            : base(MatchParent, MatchParent)
        {
        }

        public WindowManagerFlags Flags { get; set; }

        public GravityFlags Gravity { get; set; }
    }

    /// <summary>
    /// An activity's or a dialog's window. IsActive is set by the owner (true while an activity is
    /// resumed or a dialog shows).
    /// </summary>
    public class Window : Java.Lang.Object
    {
        private WindowManagerLayoutParams _attributes = new WindowManagerLayoutParams();

        public Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool IsActive { get; set; }

        public WindowManagerLayoutParams Attributes
        {
            get => _attributes;
            set => _attributes = value ?? new WindowManagerLayoutParams();
        }

        public WindowManagerFlags Flags => _attributes.Flags;

        public Color StatusBarColor { get; private set; }

        public Android.Transitions.Transition EnterTransition { get; set; }

        public Android.Transitions.Transition ReturnTransition { get; set; }

        public Drawable BackgroundDrawable { get; private set; }

        /// <summary>The window's root view: the activity's or dialog's content.</summary>
        public View DecorView { get; set; }

        private readonly System.Collections.Generic.List<WindowFeatures> _features = new System.Collections.Generic.List<WindowFeatures>();

        public void AddFlags(WindowManagerFlags flags)
        {
            _attributes.Flags |= flags;
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            _attributes.Flags = (_attributes.Flags & ~mask) | (flags & mask);
        }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            BackgroundDrawable = drawable;
        }

        /// <summary>
        /// Any feature is accepted and true is returned at any time, unlike Android, which returns
        /// whether the feature is supported and throws if requestFeature is called after content
        /// has been added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId)
        {
            if (!_features.Contains(featureId))
            {
                _features.Add(featureId);
            }

            return true;
        }
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Enter = 66,
        Del = 67,
        Menu = 82,
        Search = 84
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7
    }
}
