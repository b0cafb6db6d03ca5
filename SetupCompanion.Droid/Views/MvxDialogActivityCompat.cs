/*
 * Makes an MvvmCross dialog activity behave like an AppCompat activity. It does this by routing
 * content views, the action bar, the menu inflater, the title and lifecycle events through one
 * lazily created AppCompatDelegate. The generic subclass only narrows ViewModel to a typed view
 * model, so screens such as the settings view can derive from it. In OnCreate the delegate's setup
 * calls come before the base call. The post-create, resume, stop, destroy and configuration hooks
 * call the base first and then forward to the delegate.
 */
using Android.App;
using Android.Support.V7.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Dialog.Droid.Views;
using Android.Views;
using Android.Content;
using Android.Util;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;


namespace SetupCompanion.Droid.Views
{

    public class MvxDialogActivityCompat<TViewModel>
        : MvxDialogActivityCompat
        where TViewModel : IMvxViewModel
    {
        /// <summary>
        /// Hides the base property with a typed one. The getter casts the stored view model, so a
        /// view model of another type makes the getter throw.
        /// </summary>
        public virtual new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }

    public class MvxDialogActivityCompat
        : MvxDialogActivity
    {
        private AppCompatDelegate _compatDelegate;

        /// <summary>
        /// Created on first access and then reused, so every forwarded call below talks to the same
        /// delegate for the life of the activity.
        /// </summary>
        public AppCompatDelegate CompatDelegate => _compatDelegate ?? (_compatDelegate = AppCompatDelegate.Create(this, null));

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // AppCompat requires the view factory to be installed and the delegate's OnCreate to
            // run before the base OnCreate, which may already inflate views.
            CompatDelegate.InstallViewFactory();
            CompatDelegate.OnCreate(savedInstanceState);
            base.OnCreate(savedInstanceState);
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            CompatDelegate.OnPostCreate(savedInstanceState);
        }

        public Android.Support.V7.App.ActionBar SupportActionBar => CompatDelegate.SupportActionBar;

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            CompatDelegate.SetSupportActionBar(toolbar);
        }

        public override MenuInflater MenuInflater => CompatDelegate.MenuInflater;

        /// <summary>
        /// Content goes through the delegate so it is placed inside the AppCompat decor that hosts
        /// the support action bar; the two overloads below and AddContentView do the same.
        /// </summary>
        public override void SetContentView(int layoutResID)
        {
            CompatDelegate.SetContentView(layoutResID);
        }

        public override void SetContentView (View view)
        {
            CompatDelegate.SetContentView(view);
        }

        public override void SetContentView (View view, ViewGroup.LayoutParams p)
        {
            CompatDelegate.SetContentView(view, p);
        }

        public override void AddContentView(View view, ViewGroup.LayoutParams p)
        {
            CompatDelegate.AddContentView(view, p);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            CompatDelegate.OnPostResume();
        }

        protected override void OnTitleChanged(Java.Lang.ICharSequence title, Color color)
        {
            base.OnTitleChanged(title, color);
            CompatDelegate.SetTitle(title);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            CompatDelegate.OnConfigurationChanged(newConfig);
        }

        protected override void OnStop()
        {
            base.OnStop();
            CompatDelegate.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            CompatDelegate.OnDestroy();
        }

        public void InvalidateOptionsMenu()
        {
            CompatDelegate.InvalidateOptionsMenu();
        }
   
    public override View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
    {
      // MvvmCross's helper is tried first so views inflate with binding support; when it returns
      // null, the platform's own view creation handles the tag.
      return MvxAppCompatActivityHelper.OnCreateView(parent, name, context, attrs)
          ?? base.OnCreateView(parent, name, context, attrs);
    }
  }
}
