/*
 * Stand-in for MvvmCross 5's view model navigation (not served here): ShowViewModel builds a request
 * and hands it to the registered IMvxViewDispatcher; the loader builds the view model by IoC, calls
 * its Init methods with the request's parameters by name (or one complex parameter filled from
 * them), then Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle() : this(new Dictionary<string, string>()) { }

        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

        /// <summary>The public readable properties of an object as strings, as navigation carries them.</summary>
        public static IDictionary<string, string> FromObject(object values)
        {
            if (values == null)
            {
                return new Dictionary<string, string>();
            }
            if (values is IDictionary<string, string> dictionary)
            {
                return new Dictionary<string, string>(dictionary);
            }
            return values.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(values), CultureInfo.InvariantCulture));
        }
    }

    public class MvxRequestedBy
    {
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, MvxRequestedBy requestedBy = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data ?? new Dictionary<string, string>();
            PresentationValues = presentationBundle?.Data ?? new Dictionary<string, string>();
            RequestedBy = requestedBy;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
        public MvxRequestedBy RequestedBy { get; set; }
    }

    public interface IMvxViewModel
    {
        void Init(IMvxBundle parameters);
        void Start();
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        /// <summary>
        /// The savedState argument is ignored here, so a view model never has saved state restored
        /// before Start. MvvmCross also reloads state from a non-null savedState between Init and
        /// Start.
        /// </summary>
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            // Exceptions from construction, Init or Start pass through unwrapped here. MvvmCross
            // instead wraps them in an MvxException that names the view model type.
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
            viewModel.Init(new MvxBundle(request.ParameterValues));
            viewModel.Start();
            return viewModel;
        }
    }

    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), parameterValuesObject, presentationBundle, requestedBy);
        }

        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
        {
            var request = new MvxViewModelRequest(viewModelType, new MvxBundle(MvxBundle.FromObject(parameterValuesObject)), presentationBundle, requestedBy);
            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(request);
        }

        protected bool ChangePresentation(MvxPresentationHint hint)
        {
            return Mvx.Resolve<IMvxViewDispatcher>().ChangePresentation(hint);
        }
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public virtual void Start()
        {
        }

        /// <summary>Calls each public Init method of the view model with the parameters it names.</summary>
        public void Init(IMvxBundle parameters)
        {
            var data = parameters?.Data ?? new Dictionary<string, string>();
            foreach (var method in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                         .Where(m => m.Name == "Init" && m.DeclaringType != typeof(MvxViewModel)))
            {
                var methodParameters = method.GetParameters();
                object[] arguments;
                if (methodParameters.Length == 1 && !IsSimple(methodParameters[0].ParameterType))
                {
                    arguments = new[] { CreateComplex(methodParameters[0].ParameterType, data) };
                }
                else
                {
                    arguments = methodParameters.Select(p => data.TryGetValue(p.Name, out var text)
                        ? ReadValue(p.ParameterType, text)
                        : p.HasDefaultValue ? p.DefaultValue : DefaultOf(p.ParameterType)).ToArray();
                }
                method.Invoke(this, arguments);
            }
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return ChangePresentation(new MvxClosePresentationHint(viewModel));
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                   || type == typeof(DateTime) || type == typeof(decimal) || type == typeof(double);
        }

        private static object CreateComplex(Type type, IDictionary<string, string> data)
        {
            var value = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite && data.ContainsKey(p.Name)))
            {
                property.SetValue(value, ReadValue(property.PropertyType, data[property.Name]));
            }
            return value;
        }

        private static object ReadValue(Type type, string text)
        {
            if (string.IsNullOrEmpty(text) && type != typeof(string))
            {
                return DefaultOf(type);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxNavigatingObject, IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null)
        {
            ShowViewModel<TViewModel>(hint);
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            RegisterAppStart(new MvxAppStart<TViewModel>());
        }

        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            Mvx.RegisterSingleton(appStart);
        }
    }
}

namespace MvvmCross.Core.Views
{
    using MvvmCross.Core.ViewModels;

    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
        bool ChangePresentation(MvxPresentationHint hint);
    }

    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }
}
