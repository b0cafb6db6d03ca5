/*
 * Boots the portable Core in-process for tests. Start rebuilds the global MvvmCross container,
 * loads the portable plugins, registers the host as app version and view dispatcher, lets the
 * caller seed settings, and only then runs the App's own registrations. The container and the
 * settings environment variable are process-wide, so each Start replaces whatever the previous
 * test set up, and parallel test runs are switched off for that reason. View models that navigate
 * end up in Shown and Hints rather than on a screen, so a test can assert on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Plugins;
using SetupCompanion.Core;
using SetupCompanion.Core.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupCompanion.Tests
{
    /// <summary>
    /// Starts Core as the app does, without Android: a fresh IoC, the portable plugins, the App's
    /// registrations, and a dispatcher that records what the view models ask to show.
    /// </summary>
    public class CoreHost : IMvxViewDispatcher, IAppVersion
    {
        /// <summary>
        /// Requests are kept in call order; a test that checks Single() relies on nothing else
        /// having navigated since Start.
        /// </summary>
        public List<MvxViewModelRequest> Shown { get; } = new List<MvxViewModelRequest>();
        public List<MvxPresentationHint> Hints { get; } = new List<MvxPresentationHint>();
        public string AppVersion => "1.2.3";

        public static CoreHost Start(Action<Cheesebaron.MvxPlugins.Settings.Interfaces.ISettings> prepareSettings = null)
        {
            var host = new CoreHost();
            // Starts from an empty container, so singletons registered by an earlier test are
            // gone.
            MvxSimpleIoCContainer.Initialize();
            // A new, never-used file name each time, so settings written by one test are not read
            // by the next.
            Environment.SetEnvironmentVariable("SETUPCOMPANION_SETTINGS", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
            var plugins = new MvxPluginManager();
            // Registered before any plugin is loaded, so the loaders and later Resolve calls find
            // this manager.
            Mvx.RegisterSingleton<IMvxPluginManager>(plugins);
            plugins.EnsurePluginLoaded<MvvmCross.Plugins.Messenger.PluginLoader>();
            plugins.EnsurePluginLoaded<Cheesebaron.MvxPlugins.Settings.PluginLoader>();
            plugins.EnsurePluginLoaded<Cheesebaron.MvxPlugins.DeviceInfo.PluginLoader>();
            plugins.EnsurePluginLoaded<Cheesebaron.MvxPlugins.Connectivity.PluginLoader>();
            Mvx.RegisterSingleton<IAppVersion>(host);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(host);
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            // Runs after the settings plugin is loaded, so the instance can be resolved, and
            // before App.Initialize, so the App's registrations already see the seeded values.
            prepareSettings?.Invoke(Mvx.Resolve<Cheesebaron.MvxPlugins.Settings.Interfaces.ISettings>());
            new App().Initialize();
            return host;
        }

        public T Load<T>(object parameters = null) where T : class, IMvxViewModel
        {
            // The parameters object is flattened into a bundle, and null saved state is passed to
            // the loader, as on a first visit.
            var request = new MvxViewModelRequest(typeof(T), new MvxBundle(MvxBundle.FromObject(parameters)), null);
            return (T)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            // Records the request and reports success without creating any view.
            Shown.Add(request);
            return true;
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            Hints.Add(hint);
            return true;
        }

        public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            // Runs the action at once on the calling thread, so whatever it changes is already
            // visible when the command that queued it returns.
            action();
            return true;
        }
    }
}
