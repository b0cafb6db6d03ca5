/*
 * Shows the messages kept by the logging service and lets the user e-mail them. The send command
 * joins every non-null message into a plain text body, one message per line. It then opens the
 * platform mail composer with a fixed recipient and a subject stamped with the local time.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Email;
using MvvmCross.Platform;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
  public class LogViewModel : MvxViewModel
  {
    private readonly ILoggingService _loggingService;

    /// <summary>
    /// Exposes the service's buffer itself, not a copy.
    /// </summary>
    public RingBuffer<LoggingMessage> Messages => _loggingService.Messages;

    public LogViewModel(ILoggingService loggingService)
    {
      _loggingService = loggingService;
    }

    protected void ComposeEmail(string to, string subject, string body)
    {
      // Resolved at call time rather than injected; cc is empty and the body is sent as plain
      // text.
      var emailTask = Mvx.Resolve<IMvxComposeEmailTask>();
      emailTask.ComposeEmail(to, "", subject, body, false);
    }

    private MvxCommand _sendLogCommand;
    public ICommand SendLogCommand => _sendLogCommand ?? (_sendLogCommand = new MvxCommand(() =>
    {
      var bodyBuilder = new StringBuilder();
      foreach (var message in Messages.Where(message => message != null))
      {
        bodyBuilder.AppendLine(message.ToString());
      }

      ComposeEmail("logs@vendor.example", $"SetupCompanion Log {DateTime.Now:yyyyMMdd HH:mm:ss tt zz}", bodyBuilder.ToString());
    }));
  }
}
