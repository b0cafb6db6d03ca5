/*
 * Stand-in for MvvmCross 5's IoC container (not served here): registrations by type, lazy
 * singletons and constructor injection of the constructor with the most parameters it can fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Platform.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        void RegisterType(Type type, Func<object> constructor);
        void RegisterSingleton(Type type, Func<object> constructor);
        object IoCConstruct(Type type);
    }

    public class MvxSimpleIoCContainer : IMvxIoCProvider
    {
        public static IMvxIoCProvider Instance { get; private set; } = new MvxSimpleIoCContainer();

        /// <summary>Starts over with an empty container, as a new app process would.</summary>
        public static IMvxIoCProvider Initialize()
        {
            Instance = new MvxSimpleIoCContainer();
            return Instance;
        }

        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        private readonly object _lock = new object();

        public bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public T Resolve<T>() where T : class
        {
            if (!TryResolve(typeof(T), out var resolved))
            {
                // A failed resolve throws a plain MvxException here. MvvmCross throws
                // MvxIoCResolveException, a subclass of it, so a catch block for that subclass
                // never sees this exception.
                throw new MvxException("Failed to resolve type {0}", typeof(T).FullName);
            }
            return (T)resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var ok = TryResolve(typeof(T), out var value);
            resolved = value as T;
            return ok;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (_lock)
            {
                _resolvers.TryGetValue(type, out resolver);
            }
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public void RegisterType(Type type, Func<object> constructor)
        {
            lock (_lock)
            {
                _resolvers[type] = constructor;
            }
        }

        public void RegisterSingleton(Type type, Func<object> constructor)
        {
            var lazy = new Lazy<object>(constructor);
            RegisterType(type, () => lazy.Value);
        }

        public object IoCConstruct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType)))
                {
                    var arguments = parameters.Select(p =>
                    {
                        TryResolve(p.ParameterType, out var argument);
                        return argument;
                    }).ToArray();
                    return constructor.Invoke(arguments);
                }
            }
            throw new MvxException("Failed to construct {0}: no constructor whose parameters are all registered", type.FullName);
        }
    }
}
