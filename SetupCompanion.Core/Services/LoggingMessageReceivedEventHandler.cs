/*
 * The handler signature for MessageReceived, which carries a LoggingMessageReceivedEventArgs.
 */
namespace SetupCompanion.Core.Services
{
    public delegate void LoggingMessageReceivedEventHandler(object sender, LoggingMessageReceivedEventArgs args);
}
