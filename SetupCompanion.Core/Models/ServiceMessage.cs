/*
 * A messenger message with a status text plus flags for error and for finished loading or
 * reloading; all but Timestamp are set after construction.
 */
using System;

using MvvmCross.Plugins.Messenger;

namespace SetupCompanion.Core.Models
{
    public class ServiceMessage : MvxMessage
    {
        /// <summary>
        /// Local time, not UTC, taken when the message is created.
        /// </summary>
        public ServiceMessage(object sender) : base(sender) { Timestamp = DateTime.Now; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public bool Error { get; set; }
        public bool FinishedLoading { get; set; }
        public bool FinishedReloading { get; set; }
    }
}
