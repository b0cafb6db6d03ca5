/*
 * Opens the privacy policy page in the platform browser. The browser task comes in through the
 * constructor and is used by ShowPrivacyCommand, which records a metrics event and then shows the
 * fixed page address. The command is created on first access and reused afterwards.
 */
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.WebBrowser;
using SetupCompanion.Core.Services;
using HockeyApp;

namespace SetupCompanion.Core.ViewModels
{
    public class PrivacyViewModel : ViewModelBase
    {
        /// <summary>
        /// The injected browser task, which is the only dependency used outside the base class.
        /// </summary>
        private readonly IMvxWebBrowserTask _webBrowserTask;

        public PrivacyViewModel(IMvxWebBrowserTask webBrowserTask, IAppVersion appVersion, ISettings settings, INmtSetupClientService service) : base(appVersion, settings, service)
        {
            _webBrowserTask = webBrowserTask;
        }

        private MvxCommand _showPrivacyCommand;
        public ICommand ShowPrivacyCommand
        {
            get
            {
                _showPrivacyCommand = _showPrivacyCommand ?? new MvxCommand(DoShowPrivacyCommand);
                return _showPrivacyCommand;
            }
        }

        private void DoShowPrivacyCommand()
        {
            MetricsManager.TrackEvent("ShowPrivacy");
            _webBrowserTask.ShowWebPage("https://privacy.example/privacy-policy/");
        }
    }
}
