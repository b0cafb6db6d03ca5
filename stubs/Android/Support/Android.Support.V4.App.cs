/* Stand-in for the support library's Android.Support.V4.App (not rebuilt): FragmentActivity with
 * its SupportFragmentManager, Fragment with the usual lifecycle hooks, DialogFragment (its dialog
 * shows while the fragment is started), FragmentManager/FragmentTransaction that run transactions
 * at once and bring fragments to their host's state, and NavUtils (up = start the parent activity
 * named by ActivityAttribute.ParentActivity with ClearTop, then finish). */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>Stand-in only: a fragment's lifecycle state, in order.</summary>
    public enum FragmentState
    {
        Initializing = 0,
        Created = 1,
        ActivityCreated = 2,
        Started = 3,
        Resumed = 4
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this, null));

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(FragmentState.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.DispatchState(FragmentState.ActivityCreated);
            SupportFragmentManager.DispatchState(FragmentState.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.DispatchState(FragmentState.Resumed);
        }

        protected override void OnPause()
        {
            // Here fragments are paused, stopped and destroyed before the activity's own base
            // call; the support library makes the base call first and then dispatches to its
            // fragments.
            SupportFragmentManager.DispatchState(FragmentState.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.DispatchState(FragmentState.ActivityCreated);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.DispatchState(FragmentState.Initializing);
            base.OnDestroy();
        }

        public virtual void SupportInvalidateOptionsMenu()
        {
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Always finishes the activity. The support library's FragmentActivity first pops the
        /// fragment back stack and finishes only when that is empty; this stub has no back stack at
        /// all.
        /// </summary>
        public override void OnBackPressed()
        {
            Finish();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        private FragmentManager _childFragmentManager;

        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>Stand-in only: where the fragment is in its lifecycle.</summary>
        public FragmentState State { get; internal set; }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public FragmentManager FragmentManager { get; internal set; }

        public FragmentManager ChildFragmentManager =>
            _childFragmentManager ?? (_childFragmentManager = new FragmentManager(Activity, this));

        public Fragment ParentFragment { get; internal set; }

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        /// <summary>The container's id, or the id of the fragment element it was inflated from.</summary>
        public int Id { get; internal set; }

        internal int ContainerId { get; set; }

        public bool IsAdded => FragmentManager != null && State > FragmentState.Initializing;

        public bool IsVisible => IsAdded && View != null && View.IsShown;

        public bool IsRemoving { get; internal set; }

        public Android.Content.Res.Resources Resources => Activity?.Resources;

        public string GetString(int resId)
        {
            return Activity.GetString(resId);
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // The request code goes to the activity unchanged. In the support library it is tagged
            // with the fragment's index, so the result comes back to this fragment's
            // OnActivityResult.
            Activity.StartActivityForResult(intent, requestCode);
        }

        // ---- lifecycle hooks ----

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
        }

        // ---- steps the fragment manager runs (a dialog fragment adds its dialog) ----

        internal virtual View PerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return OnCreateView(inflater, container, savedInstanceState);
        }

        internal virtual void PerformActivityCreated(Bundle savedInstanceState)
        {
            OnActivityCreated(savedInstanceState);
        }

        internal virtual void PerformStart()
        {
            OnStart();
        }

        internal virtual void PerformStop()
        {
            OnStop();
        }

        internal virtual void PerformDestroyView()
        {
            OnDestroyView();
        }

        internal FragmentManager ChildManagerIfAny => _childFragmentManager;
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        private bool _dismissed = true;

        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        public bool ShowsDialog { get; set; } = true;

        public bool Cancelable { get; set; } = true;

        public int Style { get; private set; }

        public int Theme { get; private set; }

        /// <summary>
        /// In the support library, a no-frame or no-input style with theme 0 falls back to a panel
        /// theme. Here both values are stored as given, so OnCreateDialog gets theme 0.
        /// </summary>
        public void SetStyle(int style, int theme)
        {
            Style = style;
            Theme = theme;
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity, Theme);
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            DismissInternal();
        }

        private void DismissInternal()
        {
            if (_dismissed)
            {
                return;
            }

            _dismissed = true;
            Dialog?.Dismiss();
            FragmentManager?.BeginTransaction().Remove(this).Commit();
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            DismissInternal();
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        internal override View PerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (ShowsDialog && Dialog == null)
            {
                Dialog = OnCreateDialog(savedInstanceState);
                if (Dialog != null)
                {
                    // Android's DialogFragment also handles the no-input style: it adds window
                    // flags for no focus and no touch, then drops the title. Here that style
                    // changes nothing on the window, and only the no-title and no-frame styles
                    // remove the title.
                    if (Style == (int)DialogFragmentStyle.NoTitle || Style == (int)DialogFragmentStyle.NoFrame)
                    {
                        Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
                    }

                    Dialog.SetCancelable(Cancelable);
                    Dialog.AddOnDismissListener(this);
                    Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
                }
            }

            return base.PerformCreateView(inflater, container, savedInstanceState);
        }

        internal override void PerformActivityCreated(Bundle savedInstanceState)
        {
            if (Dialog != null && View != null)
            {
                if (View.Parent != null)
                {
                    throw new InvalidOperationException("DialogFragment can not be attached to a container view");
                }

                Dialog.SetContentView(View);
            }

            base.PerformActivityCreated(savedInstanceState);
        }

        internal override void PerformStart()
        {
            base.PerformStart();
            if (Dialog != null && !_dismissed)
            {
                Dialog.Show();
            }
        }

        internal override void PerformStop()
        {
            base.PerformStop();
            Dialog?.Hide();
        }

        internal override void PerformDestroyView()
        {
            base.PerformDestroyView();
            if (Dialog != null)
            {
                var dialog = Dialog;
                Dialog = null;
                if (!_dismissed)
                {
                    _dismissed = true;
                }

                dialog.Dismiss();
            }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity host, Fragment parent)
        {
            Host = host;
            Parent = parent;
            if (parent != null)
            {
                CurrentState = parent.State;
            }
        }

        internal FragmentActivity Host { get; }

        internal Fragment Parent { get; }

        /// <summary>Stand-in only: the state the host has reached; added fragments are brought to it.</summary>
        public FragmentState CurrentState { get; private set; }

        /// <summary>Stand-in only: the added fragments, oldest first.</summary>
        public IReadOnlyList<Fragment> Fragments => _fragments.ToList();

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentById(int id)
        {
            return _fragments.LastOrDefault(f => f.Id == id);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return tag == null ? null : _fragments.LastOrDefault(f => f.Tag == tag);
        }

        /// <summary>
        /// Stand-in only, for the layout inflater: adds a fragment declared in a layout (its id and tag
        /// from the element) and creates its view at once; the caller puts the returned view in place.
        /// </summary>
        public View AddFromLayout(Fragment fragment, int id, string tag, ViewGroup parent)
        {
            fragment.Id = id;
            fragment.Tag = tag;
            fragment.ContainerId = 0;
            Attach(fragment);
            MoveToState(fragment, FragmentState.Created, parent, false);
            if (fragment.View == null)
            {
                fragment.View = fragment.PerformCreateView(LayoutInflater.From(Host), parent, null);
                if (fragment.View != null)
                {
                    fragment.OnViewCreated(fragment.View, null);
                }
            }

            MoveToState(fragment, CurrentState, null, false);
            return fragment.View;
        }

        internal void Execute(IEnumerable<FragmentTransaction.Op> ops)
        {
            foreach (var op in ops)
            {
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Add:
                        op.Fragment.Id = op.ContainerId;
                        op.Fragment.ContainerId = op.ContainerId;
                        // The support library throws when an added fragment's tag or container id
                        // would change. Here a new tag replaces the old one, and a null tag keeps
                        // it.
                        op.Fragment.Tag = op.Tag ?? op.Fragment.Tag;
                        Attach(op.Fragment);
                        MoveToState(op.Fragment, CurrentState, null, true);
                        break;
                    case FragmentTransaction.OpKind.Replace:
                        foreach (var old in _fragments.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList())
                        {
                            RemoveFragment(old);
                        }

                        goto case FragmentTransaction.OpKind.Add;
                    case FragmentTransaction.OpKind.Remove:
                        RemoveFragment(op.Fragment);
                        break;
                }
            }
        }

        private void Attach(Fragment fragment)
        {
            // Adding a fragment that is already in this manager is ignored here; the support
            // library throws an IllegalStateException for it.
            if (_fragments.Contains(fragment))
            {
                return;
            }

            if (fragment.FragmentManager != null && fragment.FragmentManager != this)
            {
                throw new InvalidOperationException("Fragment already added to another manager: " + fragment);
            }

            fragment.FragmentManager = this;
            fragment.Activity = Host;
            fragment.ParentFragment = Parent;
            fragment.IsRemoving = false;
            _fragments.Add(fragment);
        }

        private void RemoveFragment(Fragment fragment)
        {
            if (!_fragments.Contains(fragment))
            {
                return;
            }

            fragment.IsRemoving = true;
            MoveToState(fragment, FragmentState.Initializing, null, false);
            _fragments.Remove(fragment);
            fragment.FragmentManager = null;
        }

        internal void DispatchState(FragmentState state)
        {
            CurrentState = state;
            foreach (var fragment in _fragments.ToList())
            {
                MoveToState(fragment, state, null, true);
            }
        }

        private ViewGroup FindContainer(int containerId)
        {
            if (containerId == 0)
            {
                return null;
            }

            var view = Parent != null ? Parent.View?.FindViewById(containerId) : Host?.FindViewById(containerId);
            if (view is ViewGroup group)
            {
                return group;
            }

            throw new ArgumentException($"No view found for id 0x{containerId:x} for fragment");
        }

        private void MoveToState(Fragment f, FragmentState target, ViewGroup layoutParent, bool placeView)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case FragmentState.Initializing:
                        f.OnAttach(Host);
                        // Saved state is always null in this stub: OnCreate, OnCreateView,
                        // OnActivityCreated and OnViewStateRestored never get a bundle. The
                        // support library passes the state saved before the fragment was
                        // recreated.
                        f.OnCreate(null);
                        f.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        if (f.View == null)
                        {
                            var container = placeView ? FindContainer(f.ContainerId) : layoutParent;
                            f.View = f.PerformCreateView(LayoutInflater.From(Host), container, null);
                            if (f.View != null)
                            {
                                if (placeView && container != null)
                                {
                                    container.AddView(f.View);
                                }

                                f.OnViewCreated(f.View, null);
                            }
                        }

                        f.PerformActivityCreated(null);
                        f.OnViewStateRestored(null);
                        f.State = FragmentState.ActivityCreated;
                        f.ChildManagerIfAny?.DispatchState(FragmentState.ActivityCreated);
                        break;
                    case FragmentState.ActivityCreated:
                        f.PerformStart();
                        f.State = FragmentState.Started;
                        f.ChildManagerIfAny?.DispatchState(FragmentState.Started);
                        break;
                    case FragmentState.Started:
                        f.OnResume();
                        f.State = FragmentState.Resumed;
                        f.ChildManagerIfAny?.DispatchState(FragmentState.Resumed);
                        break;
                    default:
                        return;
                }
            }

            while (f.State > target)
            {
                switch (f.State)
                {
                    case FragmentState.Resumed:
                        f.ChildManagerIfAny?.DispatchState(FragmentState.Started);
                        f.OnPause();
                        f.State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        f.ChildManagerIfAny?.DispatchState(FragmentState.ActivityCreated);
                        f.PerformStop();
                        f.State = FragmentState.ActivityCreated;
                        break;
                    case FragmentState.ActivityCreated:
                        f.ChildManagerIfAny?.DispatchState(FragmentState.Created);
                        f.PerformDestroyView();
                        if (f.View?.Parent != null)
                        {
                            f.View.Parent.RemoveView(f.View);
                        }

                        f.View = null;
                        f.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        f.ChildManagerIfAny?.DispatchState(FragmentState.Initializing);
                        f.OnDestroy();
                        f.OnDetach();
                        f.State = FragmentState.Initializing;
                        break;
                    default:
                        return;
                }
            }
        }
    }

    /// <summary>Operations run in order when committed; Commit runs them at once.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<Op> _ops = new List<Op>();
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        internal enum OpKind
        {
            Add,
            Replace,
            Remove
        }

        internal sealed class Op
        {
            public OpKind Kind;
            public int ContainerId;
            public Fragment Fragment;
            public string Tag;
        }

        public int Transition { get; private set; }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            _ops.Add(new Op { Kind = OpKind.Add, Fragment = fragment, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return Add(containerViewId, fragment, null);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(new Op { Kind = OpKind.Add, ContainerId = containerViewId, Fragment = fragment, Tag = tag });
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Replace(containerViewId, fragment, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(new Op { Kind = OpKind.Replace, ContainerId = containerViewId, Fragment = fragment, Tag = tag });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            _ops.Add(new Op { Kind = OpKind.Remove, Fragment = fragment });
            return this;
        }

        public FragmentTransaction SetTransition(int transit)
        {
            Transition = transit;
            return this;
        }

        public int Commit()
        {
            if (_committed)
            {
                throw new InvalidOperationException("commit already called");
            }

            _committed = true;
            _manager.Execute(_ops);
            // Returns 0 whatever was done. The support library returns the back-stack entry id, or
            // a negative number when the transaction was not added to the back stack, which this
            // stub cannot do.
            return 0;
        }
    }

    public static class NavUtils
    {
        /// <summary>The parent named by the activity's ActivityAttribute.ParentActivity, with ClearTop; null when none.</summary>
        public static Intent GetParentActivityIntent(Activity sourceActivity)
        {
            // Reads the parent from the activity class's own ActivityAttribute by reflection;
            // inherit is false, so an attribute on a base class is not seen. Android reads the
            // parentActivityName meta-data from the manifest.
            var attribute = sourceActivity.GetType().GetCustomAttribute<ActivityAttribute>(false);
            if (attribute?.ParentActivity == null)
            {
                return null;
            }

            return new Intent(sourceActivity, attribute.ParentActivity).AddFlags(ActivityFlags.ClearTop);
        }

        public static void NavigateUpFromSameTask(Activity sourceActivity)
        {
            var upIntent = GetParentActivityIntent(sourceActivity);
            if (upIntent == null)
            {
                throw new ArgumentException(
                    $"Activity {sourceActivity.GetType().Name} does not have a parent activity name specified.");
            }

            NavigateUpTo(sourceActivity, upIntent);
        }

        public static void NavigateUpTo(Activity sourceActivity, Intent upIntent)
        {
            upIntent.AddFlags(ActivityFlags.ClearTop);
            sourceActivity.StartActivity(upIntent);
            sourceActivity.Finish();
        }
    }
}
