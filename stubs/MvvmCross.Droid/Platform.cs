/*
 * Stand-in for MvvmCross 5's Android platform (not served here): the setup that starts the app, the
 * presenter that starts the activity of a view model, activity results for Android tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Droid.Views;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Platform.Droid
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
        Assembly ExecutableAssembly { get; }
    }
}

namespace MvvmCross.Platform.Droid.Views
{
    public class MvxIntentResultEventArgs : EventArgs
    {
        public MvxIntentResultEventArgs(int requestCode, Result resultCode, Intent data)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Data = data;
        }

        public int RequestCode { get; }
        public Result ResultCode { get; }
        public Intent Data { get; }
    }
}

namespace MvvmCross.Platform.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>Takes the activity results of the app's activities and hands them to whoever waits for one.</summary>
    public class MvxIntentResultSink
    {
        public event EventHandler<MvxIntentResultEventArgs> Result;

        public void OnResult(MvxIntentResultEventArgs result) => Result?.Invoke(this, result);
    }

    public abstract class MvxAndroidTask
    {
        protected void StartActivity(Intent intent)
        {
            var top = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (top == null)
            {
                intent.AddFlags(ActivityFlags.NewTask);
                Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent);
            }
            else
            {
                top.StartActivity(intent);
            }
        }

        protected void StartActivityForResult(int requestCode, Intent intent)
        {
            Mvx.Resolve<MvxIntentResultSink>().Result += OnMvxIntentResultReceived;
            Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.StartActivityForResult(intent, requestCode);
        }

        private void OnMvxIntentResultReceived(object sender, MvxIntentResultEventArgs e)
        {
            ProcessMvxIntentResult(e);
        }

        protected virtual void ProcessMvxIntentResult(MvxIntentResultEventArgs result)
        {
            // The handler is removed only in this base method, so an override that skips
            // base.ProcessMvxIntentResult stays subscribed and gets later results as well;
            // MvvmCross instead unsubscribes in the received-result handler before this virtual
            // runs.
            Mvx.Resolve<MvxIntentResultSink>().Result -= OnMvxIntentResultReceived;
        }
    }
}

namespace MvvmCross.Droid.Platform
{
    /// <summary>
    /// The start of an app: registers the platform's services, runs the plugin bootstrap actions of
    /// the app's assembly, creates and initializes Core's App, registers the value converters by
    /// name and learns which activity shows which view model.
    /// </summary>
    public abstract class MvxAndroidSetup : IMvxAndroidGlobals, IMvxAndroidCurrentTopActivity
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; }

        public Assembly ExecutableAssembly => GetType().Assembly;

        public Activity Activity => MvxAndroidViewPresenter.LiveActivities.LastOrDefault(a => !a.IsFinishing);

        protected abstract IMvxApplication CreateApp();

        protected virtual IMvxViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(ExecutableAssembly);

        /// <summary>The assemblies whose value converters are registered; the app's and Core's by default.</summary>
        protected virtual IEnumerable<Assembly> ValueConverterAssemblies => new[] { ExecutableAssembly, _app.GetType().Assembly };

        protected virtual void FillValueConverters(IDictionary<string, IMvxValueConverter> registry)
        {
        }

        private IMvxApplication _app;

        public virtual void Initialize()
        {
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(this);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(this);
            Mvx.RegisterSingleton(new MvxIntentResultSink());
            Mvx.RegisterSingleton<IMvxPluginManager>(new MvxPluginManager());
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            var dispatcher = new MvxAndroidViewDispatcher(CreateViewPresenter());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);

            foreach (var type in ExecutableAssembly.GetTypes().Where(t => typeof(IMvxBootstrapAction).IsAssignableFrom(t) && !t.IsAbstract))
            {
                ((IMvxBootstrapAction)Activator.CreateInstance(type)).Run();
            }

            _app = CreateApp();
            _app.Initialize();

            var converters = new Dictionary<string, IMvxValueConverter>();
            foreach (var type in ValueConverterAssemblies.Distinct().SelectMany(a => a.GetTypes())
                         .Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null))
            {
                converters[ConverterName(type.Name)] = (IMvxValueConverter)Activator.CreateInstance(type);
            }
            FillValueConverters(converters);
            Mvx.RegisterSingleton<IDictionary<string, IMvxValueConverter>>(converters);
            MvxLayoutInflater.Install(ExecutableAssembly.GetType(GetType().Namespace + ".Resource"),
                System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"));
        }

        private static string ConverterName(string typeName)
        {
            foreach (var suffix in new[] { "ValueConverter", "Converter" })
            {
                if (typeName.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return typeName.Substring(0, typeName.Length - suffix.Length);
                }
            }
            return typeName;
        }
    }

    public class MvxAndroidSetupSingleton
    {
        private static MvxAndroidSetupSingleton _instance;
        private readonly Context _applicationContext;
        private MvxAndroidSetup _setup;

        private MvxAndroidSetupSingleton(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            return _instance ?? (_instance = new MvxAndroidSetupSingleton(applicationContext));
        }

        /// <summary>Creates the app's Setup (the one subclass of MvxAndroidSetup) and runs it once.</summary>
        public void EnsureInitialized()
        {
            if (_setup != null)
            {
                return;
            }
            // The setup type is whichever non-abstract MvxAndroidSetup subclass is loaded, so
            // Single throws when there is none or more than one; MvvmCross looks for a subclass
            // named Setup instead of taking any subclass.
            var setupType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetTypes())
                .Single(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
            _setup = (MvxAndroidSetup)Activator.CreateInstance(setupType, _applicationContext);
            _setup.Initialize();
        }

        /// <summary>Forgets the setup, as a new process would (the host's restart).</summary>
        public static void Reset()
        {
            _instance = null;
        }
    }
}
