/*
 * Stand-in for MvvmCross 5's plugin loading (not served here). A plugin's portable loader asks the
 * manager for its platform adaption, the class {loader's namespace}.Droid.Plugin, found in the
 * loaded assemblies or in the assembly {loader's assembly}.Droid, and runs its Load once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Platform.Plugins
{
    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader;
        void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader;
    }

    public interface IMvxBootstrapAction
    {
        void Run();
    }

    /// <summary>Runs the loader of the plugin that its type argument names.</summary>
    public class MvxPluginBootstrapAction<TLoader> : IMvxBootstrapAction where TLoader : IMvxPluginLoader
    {
        public virtual void Run()
        {
            Mvx.Resolve<IMvxPluginManager>().EnsurePluginLoaded<TLoader>();
        }
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly HashSet<Type> _loaded = new HashSet<Type>();

        public string PlatformSuffix { get; set; } = "Droid";

        public void EnsurePluginLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            if (!_loaded.Add(typeof(TLoader)))
            {
                return;
            }
            var instance = typeof(TLoader).GetField("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            // When the loader has no public static Instance field, this stub creates a new loader
            // instance and runs it; MvvmCross instead skips such a loader and loads nothing.
            var loader = (IMvxPluginLoader)(instance ?? Activator.CreateInstance(typeof(TLoader)));
            loader.EnsureLoaded();
        }

        public void EnsurePlatformAdaptionLoaded<TLoader>() where TLoader : IMvxPluginLoader
        {
            var name = $"{typeof(TLoader).Namespace}.{PlatformSuffix}.Plugin";
            if (!_loaded.Add(typeof(TLoader).MakeArrayType()))
            {
                return;
            }
            var pluginType = FindType(name, $"{typeof(TLoader).Assembly.GetName().Name}.{PlatformSuffix}");
            if (pluginType == null)
            {
                throw new MvxException("Platform plugin {0} not found", name);
            }
            ((IMvxPlugin)Activator.CreateInstance(pluginType)).Load();
        }

        private static Type FindType(string fullName, string assemblyName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            if (type != null)
            {
                return type;
            }
            try
            {
                return Assembly.Load(new AssemblyName(assemblyName)).GetType(fullName);
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }
    }
}
