/*
 * Backs the credits screen, where each public command opens one fixed web page about a library the
 * app uses, through the injected browser task. Every command follows the same pattern: a field
 * holding the lazily built MvxCommand, a property that creates it on first read, and a private
 * handler that passes one address to ShowWebPage. The other constructor arguments are only
 * forwarded to the base class.
 */
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.WebBrowser;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
  public class LegalViewModel : ViewModelBase
  {
    /// <summary>
    /// Platform browser launcher; every handler goes through it.
    /// </summary>
    private readonly IMvxWebBrowserTask _webTask;

    public LegalViewModel(IMvxWebBrowserTask webTask, IAppVersion appVersion, ISettings settings, INmtSetupClientService service)
      : base(appVersion, settings, service)
    {
      _webTask = webTask;
    }

    private MvxCommand _showMvxPageCommand;
    /// <summary>
    /// Created on first read and then reused, so repeated bindings share one command.
    /// </summary>
    public ICommand ShowMvxPageCommand => _showMvxPageCommand ??
                                          (_showMvxPageCommand =
                                            new MvxCommand(DoShowMvxPageCommand));

    private void DoShowMvxPageCommand()
    {
      // Opens the MvvmCross project page; the address is fixed, so the view only needs to bind the
      // command.
      _webTask.ShowWebPage("https://github.com/MvvmCross/MvvmCross");
    }

    private MvxCommand _showZxingPageCommand;
    public ICommand ShowZxingPageCommand => _showZxingPageCommand ??
                                            (_showZxingPageCommand =
                                              new MvxCommand(DoShowZxingPageCommand));

    private void DoShowZxingPageCommand()
    {
      // Same pattern for the barcode scanning library's page.
      _webTask.ShowWebPage("https://github.com/redth/Zxing.Net.Mobile");
    }

    private MvxCommand _showCheesePageCommand;

    public ICommand ShowCheesePageCommand => _showCheesePageCommand ??
                                             (_showCheesePageCommand =
                                               new MvxCommand(DoShowCheesePageCommand));

    private void DoShowCheesePageCommand()
    {
      // Same pattern for the plugin library that supplies settings and connectivity.
      _webTask.ShowWebPage("https://github.com/Cheesebaron/Cheesebaron.MvxPlugins");
    }

    private MvxCommand _showPollyPageCommand;

    public ICommand ShowPollyPageCommand => _showPollyPageCommand ??
                                            (_showPollyPageCommand =
                                              new MvxCommand(DoShowPollyPageCommand));

    private void DoShowPollyPageCommand()
    {
      // Same pattern for the Polly project page.
      _webTask.ShowWebPage("https://github.com/michael-wolfenden/Polly");
    }

    private MvxCommand _showJsonPageCommand;

    public ICommand ShowJsonPageCommand => _showJsonPageCommand ??
                                            (_showJsonPageCommand =
                                              new MvxCommand(DoShowJsonPageCommand));

    private void DoShowJsonPageCommand()
    {
      // This address uses plain http, unlike the other pages.
      _webTask.ShowWebPage("http://www.newtonsoft.com/json");
    }

    private MvxCommand _showRefitPageCommand;

    public ICommand ShowRefitPageCommand => _showRefitPageCommand ??
                                            (_showRefitPageCommand =
                                              new MvxCommand(DoShowRefitPageCommand));

    private void DoShowRefitPageCommand()
    {
      // Same pattern for the Refit project page.
      _webTask.ShowWebPage("https://github.com/paulcbetts/refit");
    }

    private MvxCommand _showHttpClientPageCommand;

    public ICommand ShowHttpClientPageCommand => _showHttpClientPageCommand ??
                                           (_showHttpClientPageCommand =
                                             new MvxCommand(DoShowHttpClientPageCommand));

    private void DoShowHttpClientPageCommand()
    {
      // Same pattern for the ModernHttpClient project page.
      _webTask.ShowWebPage("https://github.com/paulcbetts/ModernHttpClient");
    }
  }
}
