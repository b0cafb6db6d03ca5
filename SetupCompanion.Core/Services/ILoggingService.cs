/*
 * A contract that exposes logged messages in a settable RingBuffer, plus a MessageReceived event.
 */
using SetupCompanion.Core.Models;

namespace SetupCompanion.Core.Services
{
    public interface ILoggingService
    {
        RingBuffer<LoggingMessage> Messages { get; set; }

        event LoggingMessageReceivedEventHandler MessageReceived;
    }
}
