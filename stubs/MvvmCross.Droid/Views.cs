/*
 * Stand-in for MvvmCross 5's Android views (not served here): activities and fragments that load
 * their view model from the intent's navigation request and bind the layouts they inflate, the
 * presenter, and the bindable list and image views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Droid.Views;

namespace MvvmCross.Droid.Views
{
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>Inflates a layout and applies its MvxBind attributes to the given data context.</summary>
    public static class MvxBindingInflater
    {
        /// <summary>(context, layoutResId, parent, attach, dataContext) -> view; filled by the host's binding step.</summary>
        public static Func<Context, int, ViewGroup, bool, object, View> Inflate { get; set; }

        public static View BindingInflate(Context context, IMvxBindingContext bindingContext, int resourceId, ViewGroup parent, bool attach)
        {
            // With no Inflate delegate set, the layout is inflated plainly and its MvxBind
            // attributes are not applied, unlike MvvmCross, which always binds what BindingInflate
            // inflates.
            return Inflate != null
                ? Inflate(context, resourceId, parent, attach, bindingContext?.DataContext)
                : LayoutInflater.From(context).Inflate(resourceId, parent, attach);
        }
    }

    /// <summary>What every Mvx activity does: load its view model from the intent, track itself, pass on results.</summary>
    internal static class MvxActivityHelper
    {
        public const string ExtraRequest = "MvxLaunchData";
        private static readonly Dictionary<string, MvxViewModelRequest> Requests = new Dictionary<string, MvxViewModelRequest>();

        public static string Store(MvxViewModelRequest request)
        {
            // The request object stays in this process-wide dictionary and only its key goes into
            // the intent, whereas MvvmCross serializes the request into the intent itself; an
            // entry whose activity never starts is never removed.
            var key = Guid.NewGuid().ToString();
            lock (Requests)
            {
                Requests[key] = request;
            }
            return key;
        }

        public static void OnCreate(Activity activity, IMvxAndroidView view)
        {
            MvxAndroidViewPresenter.LiveActivities.Add(activity);
            if (view.ViewModel == null)
            {
                var key = activity.Intent?.GetStringExtra(ExtraRequest);
                MvxViewModelRequest request = null;
                lock (Requests)
                {
                    // The entry is removed on first use, so a second OnCreate for the same intent
                    // finds no entry and loads a fresh view model of the activity's own type, with
                    // no parameters.
                    if (key != null && Requests.TryGetValue(key, out request))
                    {
                        Requests.Remove(key);
                    }
                }
                request = request ?? new MvxViewModelRequest(MvxAndroidViewPresenter.ViewModelTypeOf(view.GetType()), null, null);
                view.ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
            }
        }

        public static void OnDestroy(Activity activity) => MvxAndroidViewPresenter.LiveActivities.Remove(activity);

        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (Mvx.TryResolve<MvxIntentResultSink>(out var sink))
            {
                sink.OnResult(new MvxIntentResultEventArgs(requestCode, resultCode, data));
            }
        }
    }

    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        public static List<Activity> LiveActivities { get; } = new List<Activity>();

        private readonly Dictionary<Type, Type> _activityByViewModel;

        public MvxAndroidViewPresenter(Assembly viewAssembly)
        {
            _activityByViewModel = viewAssembly.GetTypes()
                .Where(t => typeof(Activity).IsAssignableFrom(t) && typeof(IMvxAndroidView).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType)
                .Select(t => new { View = t, ViewModel = ViewModelTypeOf(t) })
                .Where(p => p.ViewModel != null)
                .GroupBy(p => p.ViewModel)
                .ToDictionary(g => g.Key, g => g.First().View);
        }

        public static Type ViewModelTypeOf(Type viewType)
        {
            for (var type = viewType; type != null; type = type.BaseType)
            {
                var argument = type.IsGenericType ? type.GetGenericArguments().FirstOrDefault(a => typeof(IMvxViewModel).IsAssignableFrom(a)) : null;
                if (argument != null)
                {
                    return argument;
                }
            }
            return null;
        }

        public virtual void Show(MvxViewModelRequest request)
        {
            Show(CreateIntentForRequest(request));
        }

        protected virtual Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            if (!_activityByViewModel.TryGetValue(request.ViewModelType, out var activityType))
            {
                throw new InvalidOperationException($"No activity shows {request.ViewModelType.Name}");
            }
            var intent = new Intent(Context, activityType);
            intent.PutExtra(MvxActivityHelper.ExtraRequest, MvxActivityHelper.Store(request));
            return intent;
        }

        protected void Show(Intent intent)
        {
            if (TopActivity == null)
            {
                intent.AddFlags(ActivityFlags.NewTask);
            }
            Context.StartActivity(intent);
        }

        private Activity TopActivity => Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

        private Context Context => (Context)TopActivity ?? Mvx.Resolve<MvvmCross.Platform.Droid.IMvxAndroidGlobals>().ApplicationContext;

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint close)
            {
                // The newest live activity showing that view model is finished, even when it is
                // not on top, while MvvmCross closes only the top activity and only if its view
                // model matches; any other hint type does nothing here.
                var activity = LiveActivities.LastOrDefault(a => (a as IMvxAndroidView)?.ViewModel == close.ViewModelToClose);
                activity?.Finish();
            }
        }
    }

    public class MvxAndroidViewDispatcher : IMvxViewDispatcher
    {
        private readonly IMvxViewPresenter _presenter;

        public MvxAndroidViewDispatcher(IMvxViewPresenter presenter)
        {
            _presenter = presenter;
        }

        /// <summary>
        /// maskExceptions is ignored and the result is always true, so an exception from the action
        /// is not masked by this dispatcher.
        /// </summary>
        public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            Android.Host.AndroidHost.RunOnUiThread(action);
            return true;
        }

        public bool ShowViewModel(MvxViewModelRequest request) => RequestMainThreadAction(() => _presenter.Show(request));

        public bool ChangePresentation(MvxPresentationHint hint) => RequestMainThreadAction(() => _presenter.ChangePresentation(hint));
    }

    /// <summary>The launcher: shows its splash layout, runs the app's setup and then the app start.</summary>
    public abstract class MvxSplashScreenActivity : Activity
    {
        private readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Setup runs synchronously on the UI thread before the splash layout is set, whereas
            // MvvmCross starts it in the background from the splash screen and navigates once it
            // completes.
            MvvmCross.Droid.Platform.MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            SetContentView(_resourceId);
            Mvx.Resolve<IMvxAppStart>().Start();
            Finish();
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    using MvvmCross.Droid.Views;

    public class MvxAppCompatActivity : Android.Support.V7.App.AppCompatActivity, IMvxAndroidView
    {
        public MvxAppCompatActivity() { }

        protected MvxAppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxActivityHelper.OnCreate(this, this);
            base.OnCreate(bundle);
        }

        protected override void OnDestroy()
        {
            MvxActivityHelper.OnDestroy(this);
            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            MvxActivityHelper.OnActivityResult(requestCode, resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void SetContentView(int layoutResId)
        {
            SetContentView(BindingInflate(layoutResId, null));
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = true)
        {
            return MvxBindingInflater.BindingInflate(this, BindingContext, resourceId, viewGroup, attachToRoot && viewGroup != null);
        }
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public MvxAppCompatActivity() { }

        protected MvxAppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public static class MvxAppCompatActivityHelper
    {
        /// <summary>Support views are created by the layout inflater itself here, so nothing is swapped in.</summary>
        public static View OnCreateView(View parent, string name, Context context, IAttributeSet attrs) => null;
    }
}

namespace MvvmCross.Dialog.Droid.Views
{
    using MvvmCross.Droid.Views;

    /// <summary>An activity whose content is a CrossUI element tree (Root) bound to its view model.</summary>
    public class MvxDialogActivity : CrossUI.Droid.Dialog.DialogActivity, IMvxAndroidView
    {
        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxActivityHelper.OnCreate(this, this);
            base.OnCreate(bundle);
        }

        protected override void OnDestroy()
        {
            MvxActivityHelper.OnDestroy(this);
            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            MvxActivityHelper.OnActivityResult(requestCode, resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}

namespace MvvmCross.Droid.Support.V7.Fragging.Fragments
{
    using MvvmCross.Droid.Views;

    public class MvxFragment : Android.Support.V4.App.Fragment, IMvxBindingContextOwner
    {
        public MvxFragment() { }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToContainer = true)
        {
            return MvxBindingInflater.BindingInflate(Activity, BindingContext, resourceId, viewGroup, attachToContainer && viewGroup != null);
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public MvxFragment() { }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxDialogFragment : Android.Support.V4.App.DialogFragment, IMvxBindingContextOwner
    {
        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }

        /// <summary>The binding context is made with the fragment, so there is nothing left to set.</summary>
        public void EnsureBindingContextSet(Bundle savedInstanceState)
        {
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToContainer = true)
        {
            return MvxBindingInflater.BindingInflate(Activity, BindingContext, resourceId, viewGroup, attachToContainer && viewGroup != null);
        }
    }

    public class MvxDialogFragment<TViewModel> : MvxDialogFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    /// <summary>Present so the namespace that the app imports exists; its fragments live in Fragging.Fragments here.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace MvvmCross.Droid.Shared.Attributes
{
    internal static class NamespaceMarker
    {
    }
}

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>An image view that shows the picture at ImageUrl; the host's image step loads it.</summary>
    public class MvxImageView : ImageView
    {
        public MvxImageView(Context context) : base(context) { }

        public MvxImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected MvxImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string ImageUrl { get; set; }
    }

    /// <summary>A list whose rows are its ItemsSource, each inflated from ItemTemplateId and bound to its item.</summary>
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Setting ItemsSource only stores it: no adapter is created or updated here, unlike
        /// MvvmCross, whose setter feeds the list's adapter; nothing in this class runs ItemClick
        /// either.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        public int ItemTemplateId { get; set; }

        public ICommand ItemClick { get; set; }
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    using System.Collections;

    public class MvxRecyclerView : Android.Support.V7.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// As with MvxListView, ItemsSource and ItemClick are plain properties here, with no
        /// adapter fed and no click wiring, unlike MvvmCross's recycler view.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        public int ItemTemplateId { get; set; }

        public ICommand ItemClick { get; set; }
    }
}
