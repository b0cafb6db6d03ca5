/*
 * Shared base for the home screen's parts. Each part keeps its own reference to the service's
 * resource, tracks its loading state and unsaved edits, and wraps API calls so that a failure
 * becomes a logged error with an alert. Setting Resource raises the change and then calls
 * OnResourceSet, where subclasses copy what they show. Dispose ends the messenger subscription.
 */
using System;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Connectivity;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Plugins.Messenger;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    /// <summary>
    /// A part of the home screen that shows one side of the loaded resource; it gets the resource anew
    /// each time the service publishes a LocationLoadedMessage.
    /// </summary>
    public abstract class ChildViewModel : ViewModelBase
    {
        private ResourceUseV1 _resource;
        private bool _isLoading;
        private string _loadingMessage;
        private bool _isDirty;
        private MvxSubscriptionToken _locationLoadedToken;

        protected ChildViewModel(INmtSetupClientService service, IMvxMessenger messenger, ISettings settings, IConnectivity connectivity, IAppVersion appVersion)
            : base(appVersion, settings, service)
        {
            Messenger = messenger;
            Connectivity = connectivity;
            // The token is kept so that Dispose can end the subscription. The handler runs on the
            // main thread because it sets a bound property.
            _locationLoadedToken = Messenger.SubscribeOnMainThread<LocationLoadedMessage>(m => Resource = Service.Resource);
        }

        protected IMvxMessenger Messenger { get; }

        protected IConnectivity Connectivity { get; }

        public ResourceUseV1 Resource
        {
            get => _resource;
            set
            {
                _resource = value;
                RaisePropertyChanged(() => Resource);
                // Runs after the change notification, so overrides see the new value. It also runs
                // when the value is null or unchanged.
                OnResourceSet();
            }
        }

        public virtual void OnResourceSet()
        {
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set => SetProperty(ref _loadingMessage, value);
        }

        public bool IsDirty
        {
            get => _isDirty;
            set => SetProperty(ref _isDirty, value);
        }

        /// <summary>
        /// Awaits an API call while IsLoading shows the loading message; a failure is logged with the
        /// error message for the user. Returns whether the call succeeded.
        /// </summary>
        protected async Task<bool> TryDoApiStuffAsync(Task apiCall, string errorMessage, string loadingMessage = null)
        {
            LoadingMessage = loadingMessage;
            IsLoading = true;
            try
            {
                // ConfigureAwait(false) lets the rest, including the finally that clears
                // IsLoading, continue off the calling thread.
                await apiCall.ConfigureAwait(false);
                return true;
            }
            catch (Exception e)
            {
                // The exception is not rethrown. It is published with the user-facing message and
                // ShowAlert set, and the caller receives false.
                Messenger.Publish(new LoggingMessage(this)
                {
                    Message = errorMessage,
                    Exception = e,
                    Severity = LoggingSeverity.Error,
                    ShowAlert = true
                });
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public virtual void Dispose()
        {
            // Cleared after disposal, so a second call does nothing.
            _locationLoadedToken?.Dispose();
            _locationLoadedToken = null;
        }
    }
}
