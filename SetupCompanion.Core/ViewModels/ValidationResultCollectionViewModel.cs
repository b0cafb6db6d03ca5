/*
 * Lists the validation results of the service's current resource and navigates to detail, home,
 * scan, about and settings screens. Init either runs RefreshCommand when Service.ShouldRefresh is
 * set or builds the list from the cached Service.Resource. A refresh fetches a resource, passes it
 * to Initialize, and then clears IsRefreshing and ShouldRefresh even if the fetch failed.
 * Initialize builds the row view models on a background task and publishes them through
 * ValidationResults and CanContinue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{

    public class ValidationResultCollectionViewModel : ViewModelBase
    {
        private bool _canContinue;
        private List<ValidationResultViewModel> _validationResults;
        private bool _isRefreshing;

        public void Init()
        {
            // Refreshes from the service when it is flagged; otherwise passes null so Initialize
            // falls back to the cached resource.
            if (Service.ShouldRefresh)
            {
                RefreshCommand.Execute(null);
            }
            else
            {
                Initialize(null);
            }
        }

        public ValidationResultCollectionViewModel(INmtSetupClientService service, IAppVersion appVersion, ISettings settings) : base(appVersion, settings, service)
        {}

        /// <summary>
        /// The argument, or Service.Resource when it is null, only decides whether any work
        /// happens; the list itself is always read from Service.Resource.
        /// </summary>
        private void Initialize(PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1.ResourceUseV1 resource)
        {
            if (resource == null)
            {
                resource = Service.Resource;
            }

            if (resource == null)
            {
                return;
            }

            // The task is not awaited, so Initialize returns before ValidationResults is set, and
            // the change notifications are raised from a thread-pool thread.
            Task.Run(() =>
            {
                ValidationResults = Service.Resource.ValidationResults
                    .Select(result => new ValidationResultViewModel(result))
                    .ToList();
                CanContinue = Service.Resource.ShowDetails;
            });
        }

        public bool CanContinue
        {
            get => _canContinue;
            set
            {
                _canContinue = value;
                RaisePropertyChanged(() => CanContinue);
            }
        }

        public List<ValidationResultViewModel> ValidationResults
        {
            get => _validationResults;
            set
            {
                _validationResults = value;
                RaisePropertyChanged(() => ValidationResults);
            }
        }

        public ICommand ResultClickedCommand
        {
            get
            {
                // A new command is created on each get; it is disabled for rows whose model
                // disallows details and passes the row's Key as the navigation parameter the
                // detail screen's Init receives.
                return new MvxCommand<ValidationResultViewModel>(
                    v => { ShowViewModel<ValidationResultDetailViewModel>(new {key = v.Model.Key}); },
                    v => v.CanShowDetails);
            }
        }

        public ICommand GoToHomeCommand
        {
            get { return new MvxCommand(() => { ShowViewModel<HomeViewModel>(); }); }
        }

        public ICommand GoBackCommand
        {
            get
            {
                // Clears the navigation stack and returns to scanning for the service's current
                // serial.
                return new MvxCommand(
                    () => { ClearStackAndShowViewModel<ScanViewModel>(new ScanViewModel.NavigationParameters {Serial = Service.Serial}); });
            }
        }

        public bool ShouldRefresh => Service.ShouldRefresh;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        private MvxCommand _goToAboutCommand;
        private MvxCommand _goToSettingsCommand;

        public ICommand RefreshCommand
        {
            get
            {
                // Fetch failures are logged rather than rethrown, and ShouldRefresh is cleared
                // either way, so the next Init uses whatever resource is cached instead of
                // retrying.
                return new MvxCommand(async () =>
                {
                    IsRefreshing = true;
                    try
                    {
                        Initialize(await Service.GetResource());    
                    }
                    catch (System.Exception e)
                    {
                        Mvx.TaggedError("RefreshCommand", "Failed to refresh {0}", e);
                    }
                    
                    IsRefreshing = false;
                    Service.ShouldRefresh = false;
                });
            }
        }

        public ICommand GoToAboutCommand
        {
            get
            {
                _goToAboutCommand = _goToAboutCommand ?? new MvxCommand(() => { ShowViewModel<AppInfoViewModel>(); });
                return _goToAboutCommand;
            }
        }
        
        public ICommand GoToSettingsCommand
        {
            get
            {
                _goToSettingsCommand = _goToSettingsCommand ?? new MvxCommand(() => { ShowViewModel<SettingsViewModel>(); });
                return _goToSettingsCommand;
            }
        }
    }

}
