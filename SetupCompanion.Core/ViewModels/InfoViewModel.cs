/*
 * Shows the details of the current resource as bindable properties and lets the user reload it or
 * go to scanning. OnResourceSet runs when the inherited Resource is set and copies the name, type,
 * location, tenant, site and binding times into the properties. The refresh command asks the
 * service for the resource again and hands the pending call to the inherited API helper, together
 * with its progress and error texts.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using Cheesebaron.MvxPlugins.Connectivity;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;
using Cheesebaron.MvxPlugins.Settings.Interfaces;

namespace SetupCompanion.Core.ViewModels
{
  public class InfoViewModel : ChildViewModel
  {
    private string _locationName;
    private string _name;
    private string _type;
    private string _tenantName;
    private string _tenantKey;
    private string _siteName;
    private DateTime _bindingStart;
    private DateTime? _bindingEnd;

    public InfoViewModel(INmtSetupClientService service, IMvxMessenger messenger, ISettings settings, IConnectivity connectivity, IAppVersion appVersion) 
      : base(service, messenger, settings, connectivity, appVersion)
    {
    }

    public override void OnResourceSet()
    {
      // Loading is cleared before the null check, so a null resource still ends the busy state
      // while every property keeps its previous value.
      IsLoading = false;
      if (Resource == null) return;
      Name = Resource.Name;
      Type = Resource.Type;
      // Each nested part is copied only when present; a missing location, tenant or site leaves
      // the matching property with whatever it held before rather than null.
      if (Resource.Location != null) LocationName = Resource.Location.Name;
      if (Resource.Tenant != null)
      {
        TenantName = Resource.Tenant.Name;
        TenantKey = Resource.Tenant.Key;
      }

      if (Resource.Site != null) SiteName = Resource.Site.Name;
      if (Resource.Binding == null) return;
      // Binding times are shown in device local time; a null End stays null, so BindingEnd has no
      // value for an open-ended binding.
      BindingStart = Resource.Binding.Start.ToLocalTime();
      BindingEnd = Resource.Binding.End?.ToLocalTime();
    }

    public string LocationName
    {
      get => _locationName;
      set => SetProperty(ref _locationName, value);
    }

    public string Name
    {
      get => _name;
      set => SetProperty(ref _name, value);
    }

    public string Type
    {
      get => _type;
      set => SetProperty(ref _type, value);
    }

    public string TenantName
    {
      get => _tenantName;
      set => SetProperty(ref _tenantName, value);
    }

    public string TenantKey
    {
      get => _tenantKey;
      set => SetProperty(ref _tenantKey, value);
    }

    public string SiteName
    {
      get => _siteName;
      set => SetProperty(ref _siteName, value);
    }

    public DateTime BindingStart
    {
      get => _bindingStart;
      set => SetProperty(ref _bindingStart, value);
    }

    public DateTime? BindingEnd
    {
      get => _bindingEnd;
      set => SetProperty(ref _bindingEnd, value);
    }

    private MvxAsyncCommand _refreshResourceCommand;
    /// <summary>
    /// The command is built on first access and cached, so every binding gets the same instance.
    /// </summary>
    public ICommand RefreshResourceCommand =>
      _refreshResourceCommand ?? (_refreshResourceCommand =
        new MvxAsyncCommand(DoRefreshResourceCommand));

    private async Task DoRefreshResourceCommand()
    {
      HockeyApp.MetricsManager.TrackEvent("RefreshResource");
      // The pending call is passed unawaited to the helper, which receives the error and progress
      // texts; nothing follows the await, so ConfigureAwait(false) leaves no code to resume off
      // the UI thread.
      var result = Service.GetResource();

      await TryDoApiStuffAsync(result, AppStrings.ErrorRefreshingResource,
        AppStrings.RefreshingResource).ConfigureAwait(false);
    }

    private MvxCommand _goToScanCommand;
    /// <summary>
    /// Built lazily like the refresh command; it only navigates and carries no parameters.
    /// </summary>
    public ICommand GoToScanCommand =>
      _goToScanCommand ?? (_goToScanCommand =
        new MvxCommand(() => ShowViewModel<ScanViewModel>()));
  }
}
