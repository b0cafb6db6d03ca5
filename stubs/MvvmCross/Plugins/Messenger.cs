/*
 * Stand-in for the MvvmCross 5 Messenger plugin (not served here): publish/subscribe by message
 * type; subscriptions last until unsubscribed or their token is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        public MvxSubscriptionToken(Guid id, Action unsubscribe)
        {
            Id = id;
            _unsubscribe = unsubscribe;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        void Publish(MvxMessage message);
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Action<MvxMessage>>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Action<MvxMessage>>>();

        /// <summary>
        /// The reference and tag arguments are ignored in all three Subscribe methods, so each
        /// delivery action is held strongly until it is unsubscribed. MvvmCross holds weak
        /// subscriptions through weak references, so those can end when nothing else keeps the
        /// target alive.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m => deliveryAction((TMessage)m));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m =>
            {
                if (Mvx.TryResolve<IMvxMainThreadDispatcher>(out var dispatcher))
                {
                    dispatcher.RequestMainThreadAction(() => deliveryAction((TMessage)m));
                }
                else
                {
                    deliveryAction((TMessage)m);
                }
            });

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m => Task.Run(() => deliveryAction((TMessage)m)));

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(typeof(TMessage), out var byId))
                {
                    byId.Remove(subscriptionToken.Id);
                }
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage => Publish((MvxMessage)message);

        public void Publish(MvxMessage message)
        {
            List<Action<MvxMessage>> actions;
            lock (_subscriptions)
            {
                // Subscribers to any base type of the message also receive it here. MvvmCross
                // looks up only the subscribers of the exact message type being published.
                actions = _subscriptions.Where(s => s.Key.IsInstanceOfType(message)).SelectMany(s => s.Value.Values).ToList();
            }
            foreach (var action in actions)
            {
                action(message);
            }
        }

        private MvxSubscriptionToken Add<TMessage>(Action<MvxMessage> action) where TMessage : MvxMessage
        {
            var id = Guid.NewGuid();
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var byId))
                {
                    _subscriptions[typeof(TMessage)] = byId = new Dictionary<Guid, Action<MvxMessage>>();
                }
                byId[id] = action;
            }
            return new MvxSubscriptionToken(id, () => Unsubscribe<TMessage>(new MvxSubscriptionToken(id, null)));
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            // Each call replaces the registered hub, which drops every existing subscription.
            // MvvmCross's loader registers the hub only on the first call.
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }
    }
}
