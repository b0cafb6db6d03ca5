/* Stand-in for the support library's Android.Support.V7.App (not rebuilt): AppCompatActivity with
 * its support action bar (a default one, or the one set from a Toolbar), ActionBar (title,
 * subtitle, home-as-up, background), AppCompatDelegate (an activity's content, menu inflater and
 * action bar, used by activities that are not AppCompatActivity) and the support AlertDialog. */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;

namespace Android.Support.V7.App
{
    using View = Android.Views.View;
    using Toolbar = Android.Support.V7.Widget.Toolbar;

    public class ActionBar : Java.Lang.Object
    {
        private string _title;
        private string _subtitle;

        public ActionBar(Context themedContext, Toolbar toolbar)
        {
            ThemedContext = themedContext;
            Toolbar = toolbar;
        }

        public Context ThemedContext { get; }

        /// <summary>Stand-in only: the toolbar that acts as this action bar, if any.</summary>
        public Toolbar Toolbar { get; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                if (Toolbar != null)
                {
                    Toolbar.Title = value;
                }
            }
        }

        public string Subtitle
        {
            get => _subtitle;
            set
            {
                _subtitle = value;
                if (Toolbar != null)
                {
                    Toolbar.Subtitle = value;
                }
            }
        }

        public bool IsShowing { get; private set; } = true;

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public bool HomeButtonEnabled { get; private set; }

        public Drawable BackgroundDrawable { get; private set; }

        public void SetTitle(int resId)
        {
            Title = ThemedContext.GetString(resId);
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        public void SetBackgroundDrawable(Drawable d)
        {
            BackgroundDrawable = d;
        }

        public void Show()
        {
            IsShowing = true;
        }

        public void Hide()
        {
            IsShowing = false;
        }
    }

    public interface IAppCompatCallback
    {
    }

    /// <summary>Gives an activity an action bar and routes its content, title and menu.</summary>
    public class AppCompatDelegate : Java.Lang.Object
    {
        private readonly Activity _activity;
        private ActionBar _actionBar;

        private AppCompatDelegate(Activity activity, IAppCompatCallback callback)
        {
            _activity = activity;
        }

        public static AppCompatDelegate Create(Activity activity, IAppCompatCallback callback)
        {
            return new AppCompatDelegate(activity, callback);
        }

        /// <summary>
        /// Unlike the support library, which gives null when the theme supplies no action bar, this
        /// stub always builds one on first use and titles it from the activity.
        /// </summary>
        public ActionBar SupportActionBar => _actionBar ?? (_actionBar = NewActionBar(null));

        public MenuInflater MenuInflater => new MenuInflater(_activity);

        /// <summary>
        /// This stub does nothing here or in the lifecycle methods below. The support library
        /// installs its own layout inflater factory here and does its window setup in those
        /// methods.
        /// </summary>
        public void InstallViewFactory()
        {
        }

        public void OnCreate(Bundle savedInstanceState)
        {
        }

        public void OnPostCreate(Bundle savedInstanceState)
        {
        }

        public void OnPostResume()
        {
        }

        public void OnStop()
        {
        }

        public void OnDestroy()
        {
        }

        public void OnConfigurationChanged(Configuration newConfig)
        {
        }

        /// <summary>
        /// This stub replaces the bar without checking anything. The support library throws here
        /// when the window decor already supplies an action bar.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar)
        {
            _actionBar = NewActionBar(toolbar);
        }

        public void SetContentView(int resId)
        {
            _activity.SetContentViewCore(resId);
        }

        public void SetContentView(View view)
        {
            _activity.SetContentViewCore(view, null);
        }

        public void SetContentView(View view, ViewGroup.LayoutParams layoutParams)
        {
            _activity.SetContentViewCore(view, layoutParams);
        }

        public void AddContentView(View view, ViewGroup.LayoutParams layoutParams)
        {
            // This stub adds the view straight to the decor view. The support library adds it to
            // the view holding the content id inside its own decor.
            var content = _activity.Window.DecorView as ViewGroup;
            content?.AddView(view, layoutParams);
        }

        public void SetTitle(Java.Lang.ICharSequence title)
        {
            SupportActionBar.Title = title?.ToString();
        }

        public void InvalidateOptionsMenu()
        {
            _activity.InvalidateOptionsMenu();
        }

        private ActionBar NewActionBar(Toolbar toolbar)
        {
            var bar = new ActionBar(_activity, toolbar);
            bar.Title = _activity.Title;
            return bar;
        }
    }

    public class AppCompatActivity : FragmentActivity, IAppCompatCallback
    {
        private AppCompatDelegate _delegate;

        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public AppCompatDelegate Delegate => _delegate ?? (_delegate = AppCompatDelegate.Create(this, this));

        public ActionBar SupportActionBar => Delegate.SupportActionBar;

        public void SetSupportActionBar(Toolbar toolbar)
        {
            Delegate.SetSupportActionBar(toolbar);
        }

        public override void SupportInvalidateOptionsMenu()
        {
            InvalidateOptionsMenu();
        }

        protected override void OnTitleChanged(Java.Lang.ICharSequence title, Color color)
        {
            base.OnTitleChanged(title, color);
            Delegate.SetTitle(title);
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context)
            : base(context)
        {
        }

        public AlertDialog(Context context, int themeResId)
            : base(context, themeResId)
        {
        }

        public new class Builder : AlertDialogBuilderBase<Builder, AlertDialog>
        {
            public Builder(Context context)
                : base(context, 0)
            {
            }

            public Builder(Context context, int themeResId)
                : base(context, themeResId)
            {
            }

            protected override AlertDialog NewDialog(Context context, int themeResId)
            {
                return new AlertDialog(context, themeResId);
            }
        }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context)
            : base(context)
        {
        }

        public AppCompatDialog(Context context, int theme)
            : base(context, theme)
        {
        }
    }
}
