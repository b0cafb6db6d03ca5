using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using HockeyApp;
using MvvmCross.Core.ViewModels;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    /// <summary>Chooses the API environment that the app talks to; the choice is kept in the setting "api".</summary>
    public class DeveloperViewModel : ViewModelBase
    {
        private string _message;

        public DeveloperViewModel(IAppVersion appVersion, ISettings settings, INmtSetupClientService service)
            : base(appVersion, settings, service)
        {
        }

        public List<string> HostNames => Constants.HostDefinitions.Keys.ToList();

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        private MvxCommand<string> _selectApiCommand;
        public ICommand SelectApiCommand => _selectApiCommand ?? (_selectApiCommand = new MvxCommand<string>(api =>
        {
            MetricsManager.TrackEvent("ApiChanged", new Dictionary<string, string> { ["Api"] = api });
            Settings.AddOrUpdateValue("api", api);
            // The API client keeps its base address; dropping it makes the next call use the new host.
            Service.LogOut();
            RaisePropertyChanged(() => Environment);
            Message = $"{AppStrings.ApiChanged}: {api}\n{AppStrings.ApiChangedMessage}";
        }, api => Constants.HostDefinitions.ContainsKey(api ?? "")));
    }
}
