/*
 * Stand-in for MvvmCross 5's MvvmCross.Platform.WeakSubscription (not served here): property change
 * subscriptions that end when disposed (held strongly here).
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MvvmCross.Platform.WeakSubscription
{
    public class MvxNotifyPropertyChangedEventSubscription : IDisposable
    {
        private INotifyPropertyChanged _source;
        private readonly PropertyChangedEventHandler _handler;

        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> handler)
        {
            _source = source;
            _handler = (sender, args) =>
            {
                if (propertyName == null || string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == propertyName)
                {
                    handler(sender, args);
                }
            };
            _source.PropertyChanged += _handler;
        }

        public void Dispose()
        {
            if (_source != null)
            {
                _source.PropertyChanged -= _handler;
                _source = null;
            }
        }
    }

    public static class MvxWeakSubscriptionExtensionMethods
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
            => new MvxNotifyPropertyChangedEventSubscription(source, null, handler);

        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe<T>(this INotifyPropertyChanged source, Expression<Func<T>> property, EventHandler<PropertyChangedEventArgs> handler)
            => new MvxNotifyPropertyChangedEventSubscription(source, ((MemberExpression)property.Body).Member.Name, handler);
    }
}
