/*
 * A timestamped log entry sent through the messenger; ToString turns it into one readable line.
 */
using System;

using MvvmCross.Plugins.Messenger;

namespace SetupCompanion.Core.Models
{
    public class LoggingMessage : MvxMessage
    {
        public LoggingMessage(object sender) : base(sender) { Timestamp = DateTime.Now; }

        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public bool ShowAlert { get; set; }
        public LoggingSeverity Severity { get; set; }

        public override string ToString()
        {
            // H gives an unpadded 24-hour hour and zzz the local UTC offset; the line always ends
            // with a colon.
            string ret = string.Format("{0:dd/MM/yyyy H:mm:ss zzz} - {1} - {2}:", Timestamp, Severity, Message);
            if (Exception != null)
            {
                // Only the stack trace is written, not the exception's message or type.
                ret += string.Format("\n---- Stack Trace Start ----\n{0}\n---- Stack Trace End ----\n", Exception.StackTrace);
            }
            return ret;
        }
    }
}
