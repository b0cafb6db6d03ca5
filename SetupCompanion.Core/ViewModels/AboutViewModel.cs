/*
 * Backs the about page. Its store command records a metrics event and then opens the given address
 * in the device browser through the injected web-browser task.
 */
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using HockeyApp;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.WebBrowser;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        private readonly IMvxWebBrowserTask _webBrowserTask;

        public AboutViewModel(IMvxWebBrowserTask webBrowserTask, IAppVersion appVersion, ISettings settings, INmtSetupClientService service)
            : base(appVersion, settings, service)
        {
            _webBrowserTask = webBrowserTask;
        }

        public string AndroidStoreUrl => "https://play.example/store/apps/details?id=setupcompanion.droid";

        private MvxCommand<string> _showInStoreCommand;
        /// <summary>
        /// Created on first read and reused after that. The url to open is the command's parameter,
        /// not AndroidStoreUrl itself.
        /// </summary>
        public ICommand ShowInStoreCommand => _showInStoreCommand ?? (_showInStoreCommand = new MvxCommand<string>(url =>
        {
            MetricsManager.TrackEvent("ShowInStore");
            _webBrowserTask.ShowWebPage(url);
        }));
    }
}
