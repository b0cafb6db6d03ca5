/*
 * Stand-in for MvvmCross 5's MvvmCross.Platform (not served here): the static IoC and trace entry
 * point, written from the project's callers.
 */
using System;
using System.Diagnostics;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        public static IMvxIoCProvider IocProvider => MvxSimpleIoCContainer.Instance;

        public static T Resolve<T>() where T : class => IocProvider.Resolve<T>();

        public static bool TryResolve<T>(out T resolved) where T : class => IocProvider.TryResolve(out resolved);

        public static bool CanResolve<T>() where T : class => IocProvider.CanResolve(typeof(T));

        public static void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => IocProvider.RegisterType(typeof(TFrom), () => IocProvider.IoCConstruct(typeof(TTo)));

        public static void RegisterType<T>(Func<T> constructor) where T : class
            => IocProvider.RegisterType(typeof(T), constructor);

        public static void RegisterSingleton<T>(T instance) where T : class
            => IocProvider.RegisterSingleton(typeof(T), () => instance);

        public static void RegisterSingleton<T>(Func<T> constructor) where T : class
            => IocProvider.RegisterSingleton(typeof(T), constructor);

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => IocProvider.RegisterSingleton(typeof(TInterface), () => IocProvider.IoCConstruct(typeof(TType)));

        public static T IocConstruct<T>() where T : class => (T)IocProvider.IoCConstruct(typeof(T));

        public static object IocConstruct(Type type) => IocProvider.IoCConstruct(type);

        /// <summary>Every trace line goes here as well as to the debug output.</summary>
        public static event Action<MvxTraceLevel, string> TraceWritten;

        public static void Trace(string message, params object[] args) => Trace(MvxTraceLevel.Diagnostic, message, args);

        public static void Trace(MvxTraceLevel level, string message, params object[] args) => Write(level, null, message, args);

        public static void Warning(string message, params object[] args) => Write(MvxTraceLevel.Warning, null, message, args);

        public static void Error(string message, params object[] args) => Write(MvxTraceLevel.Error, null, message, args);

        public static void TaggedTrace(string tag, string message, params object[] args) => Write(MvxTraceLevel.Diagnostic, tag, message, args);

        public static void TaggedTrace(MvxTraceLevel level, string tag, string message, params object[] args) => Write(level, tag, message, args);

        public static void TaggedWarning(string tag, string message, params object[] args) => Write(MvxTraceLevel.Warning, tag, message, args);

        public static void TaggedError(string tag, string message, params object[] args) => Write(MvxTraceLevel.Error, tag, message, args);

        /// <summary>
        /// Tracing here needs no registered trace service and does no level filtering: each line
        /// goes to the debug output and to TraceWritten. MvvmCross routes trace lines through the
        /// trace service that its setup registers.
        /// </summary>
        private static void Write(MvxTraceLevel level, string tag, string message, object[] args)
        {
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            if (tag != null)
            {
                text = tag + ": " + text;
            }
            Debug.WriteLine(text, level.ToString());
            TraceWritten?.Invoke(level, text);
        }
    }
}

namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }
}

namespace MvvmCross.Platform.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message, params object[] args) : base(args.Length == 0 ? message : string.Format(message, args)) { }

        public MvxException(Exception inner, string message) : base(message, inner) { }
    }

    public static class MvxExceptionExtensions
    {
        public static string ToLongString(this Exception exception)
        {
            if (exception == null)
            {
                return "null exception";
            }
            var text = exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace;
            return exception.InnerException == null ? text : text + "\nInnerException was " + exception.InnerException.ToLongString();
        }
    }
}
