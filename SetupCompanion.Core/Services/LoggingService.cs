/*
 * Collects every LoggingMessage published on the messenger into a bounded in-memory buffer and
 * re-raises each one as an event for listeners such as a log view. The subscription starts in the
 * constructor and lasts until Dispose.
 */
using System;
using MvvmCross.Plugins.Messenger;
using SetupCompanion.Core.Models;

namespace SetupCompanion.Core.Services
{
    public class LoggingMessageReceivedEventArgs : EventArgs
    {
        public LoggingMessage Message { get; set; }
    }

    public class LoggingService : ILoggingService, IDisposable
    {
        /// <summary>
        /// Capacity is 500 messages.
        /// </summary>
        public RingBuffer<LoggingMessage> Messages { get; set; }

        public event LoggingMessageReceivedEventHandler MessageReceived;

        
        private MvxSubscriptionToken _subscriptionToken;
        private readonly IMvxMessenger _messenger;

        public LoggingService(IMvxMessenger messenger)
        {
            Messages = new RingBuffer<LoggingMessage>(500);
            _messenger = messenger;
            // The token must be kept in a field; MvvmCross messenger subscriptions are weak by
            // default and would be dropped once the token is collected.
            _subscriptionToken =
            _messenger.Subscribe<LoggingMessage>(ReceivedMessage);
        }

        private void ReceivedMessage(LoggingMessage message)
        {
            Messages.Add(message);

            MessageReceived?.Invoke(this, new LoggingMessageReceivedEventArgs(){Message = message});
        }

        /// <summary>
        /// Safe to call more than once: the token is nulled after unsubscribing and later calls
        /// return early.
        /// </summary>
        public void Dispose()
        {
            if (_subscriptionToken == null)
            {
                return;
            }
            _messenger.Unsubscribe<LoggingMessage>(_subscriptionToken);
            _subscriptionToken.Dispose();
            _subscriptionToken = null;
        }
    }
}
