/*
 * Stand-in for MvvmCross 5's binding context and inline (code) bindings (not served here). An inline
 * binding copies a view model property to a target property, now and on every change of it.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        event EventHandler DataContextChanged;
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private object _dataContext;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler DataContextChanged;
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxInlineBindingTarget<TViewModel>
    {
        public MvxInlineBindingTarget(IMvxBindingContextOwner owner)
        {
            Owner = owner;
        }

        public IMvxBindingContextOwner Owner { get; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxInlineBindingTarget<TViewModel> CreateInlineBindingTarget<TViewModel>(this IMvxBindingContextOwner owner)
        {
            return new MvxInlineBindingTarget<TViewModel>(owner);
        }

        /// <summary>
        /// Bind reads and listens to only the data context present at the call: with none, nothing
        /// is copied, and a DataContext set later is not followed, unlike MvvmCross, whose bindings
        /// move to a new data context.
        /// </summary>
        public static TTarget Bind<TTarget, TViewModel>(this TTarget target, MvxInlineBindingTarget<TViewModel> bindingTarget,
            Expression<Func<TTarget, object>> targetProperty, Expression<Func<TViewModel, object>> sourceProperty)
        {
            var targetMember = (PropertyInfo)MemberOf(targetProperty.Body);
            var sourceMember = (PropertyInfo)MemberOf(sourceProperty.Body);
            void Copy()
            {
                var source = bindingTarget.Owner.BindingContext?.DataContext;
                if (source != null)
                {
                    targetMember.SetValue(target, sourceMember.GetValue(source));
                }
            }
            Copy();
            if (bindingTarget.Owner.BindingContext?.DataContext is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == sourceMember.Name)
                    {
                        Copy();
                    }
                };
            }
            return target;
        }

        private static MemberInfo MemberOf(Expression body)
        {
            return body is UnaryExpression unary ? ((MemberExpression)unary.Operand).Member : ((MemberExpression)body).Member;
        }
    }
}

namespace MvvmCross.Binding.Droid.BindingContext
{
    /// <summary>A binding context whose layouts are inflated with their MvxBind attributes applied.</summary>
    public interface IMvxAndroidBindingContext : MvvmCross.Binding.BindingContext.IMvxBindingContext
    {
    }
}
