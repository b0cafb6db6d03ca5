/*
 * Entry screen that turns a typed or scanned serial into a loaded resource and then moves on to
 * the validation results screen. Init stores the navigation parameters and StartAsync acts on
 * them: it loads a URL at once, cleans a serial into the entry field, and fetches user info once
 * into settings. TryLoadResourceCommand picks the serial to use and diverts one reserved value to
 * the developer screen. It then calls TryLoadResource, which serialises loads with a semaphore and
 * reports problems through the Error event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Input;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using Cheesebaron.MvxPlugins.Connectivity;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using SetupCompanion.Core.Extensions;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;
using Refit;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System.Threading.Tasks;
using HockeyApp;

namespace SetupCompanion.Core.ViewModels
{
    public class ScanViewModel : ViewModelBase
    {
        /// <summary>
        /// Values passed in when navigating here. Either one may be empty, and StartAsync checks
        /// each of them separately.
        /// </summary>
        public class NavigationParameters
        {
            public string Url { get; set; }
            public string Serial { get; set; }
        }
        private NavigationParameters _lastNavigationParameters;

        private readonly IConnectivity _connectivity;
        private bool _isLoading;
        private string _serial;

        private MvxAsyncCommand<string> _tryLoadResourceCommand;
        private MvxCommand _goToMainCommand;
        private MvxCommand _goToLogCommand;
        private MvxCommand _goToChangeApiCommand;
        private MvxCommand _goToSettingsCommand;

        /// <summary>
        /// Must run before StartAsync, which reads the stored parameters without checking them for
        /// null.
        /// </summary>
        public void Init(NavigationParameters navParams)
        {
            _lastNavigationParameters = navParams;
            IsLoading = false;
        }

        /// <summary>
        /// The URL load is awaited before the serial is set, and the user lookup runs last whatever
        /// the parameters hold.
        /// </summary>
        public async Task StartAsync(CancellationToken token = default)
        {
            if (!string.IsNullOrEmpty(_lastNavigationParameters.Url))
            {
                // This will now load the resource and set the view.
                await TryLoadResource(_lastNavigationParameters.Url);
            }

            if (!string.IsNullOrEmpty(_lastNavigationParameters.Serial))
            {
                // Serials with this prefix are reduced through Service.GetSerialFromUrl, and all
                // others are shown as given.
                Serial = _lastNavigationParameters.Serial.StartsWith("oblavel")
                    ? CleanSerial(_lastNavigationParameters.Serial)
                    : _lastNavigationParameters.Serial;
            }

            await DoLoadUserCommand(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Lets only one TryLoadResource body run at a time, because its initial count is 1.
        /// </summary>
        readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public ScanViewModel(INmtSetupClientService service, ISettings settings, IConnectivity connectivity, IAppVersion appVersion) : base(appVersion, settings, service)
        {
            _connectivity = connectivity;
        }

        /// <summary>
        /// Raised with a user-facing message for every load failure except a 401, which goes
        /// through ReturnToWelcome instead.
        /// </summary>
        public event EventHandler<string> Error;

        /// <summary>
        /// Reset by Init and by the finally block of TryLoadResource, so it reads false after every
        /// load attempt ends.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public string Serial
        {
            get => _serial;
            set
            {
                _serial = value;
                RaisePropertyChanged(() => Serial);
            }
        }

        public ICommand TryLoadResourceCommand
        {
            get
            {
                _tryLoadResourceCommand = _tryLoadResourceCommand ?? new MvxAsyncCommand<string>(DoTryLoadResource);
                return _tryLoadResourceCommand;
            }
        }

        /// <summary>
        /// The command parameter wins over the Serial property. For example, a null parameter and a
        /// Serial of 123 loads 123, while two empty values return without reporting anything.
        /// </summary>
        private async Task DoTryLoadResource(string serial)
        {
            if (string.IsNullOrEmpty(Serial) && string.IsNullOrEmpty(serial))
            {
                return;
            }

            string serialToUse = serial;
            if (string.IsNullOrEmpty(serialToUse))
            {
                serialToUse = Serial;
            }

            // This one fixed value opens the developer screen instead of loading a resource.
            if (serialToUse == "42133742")
            {
                MetricsManager.TrackEvent("ChangeAPI");
                GoToChangeApiCommand.Execute(null);
                return;
            }

            // Values with this prefix are passed through Service.GetSerialFromUrl before the
            // lookup.
            if (serialToUse.StartsWith("oblavel-serial"))
            {
                serialToUse = Service.GetSerialFromUrl(serialToUse);
            }

            MetricsManager.TrackEvent("LoadResource", new Dictionary<string, string> { { "Serial", serialToUse } });
            await TryLoadResource(serialToUse).ConfigureAwait(false);
        }

        /// <summary>
        /// The connectivity check comes before the semaphore wait. Its early return therefore never
        /// reaches the finally block, and no Release happens without a matching wait.
        /// </summary>
        private async Task TryLoadResource(string serial)
        {
            if (!_connectivity.IsConnected)
            {
                Error?.Invoke(this, AppStrings.ErrorNoInternet2);
                return;
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                if (IsLoading)
                {
                    return;
                }

                IsLoading = true;

                if (!string.IsNullOrEmpty(serial))
                {
                    // Navigation happens only for a non-null resource, and a null result ends
                    // silently with IsLoading reset.
                    var resource = await Service.GetResource(serial).ConfigureAwait(false);
                    if (resource != null)
                    {
                        GoToMainCommand.Execute(null);
                    }
                }
                else
                {
                    Error?.Invoke(this, AppStrings.EnterSerialOrScanQr);
                }
            }
            catch (Exception ex)
            {
                // Refit API failures map the status code to a message. A 401 gives the
                // unauthorized text and returns to the welcome screen, a 404 gives the not-found
                // text, and any other status gives the generic resource error. Other exceptions
                // report their own message.
                if (ex is ApiException apiException)
                {
                    var doReturnToWelcome = false;

                    string message;
                    switch (apiException.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            message = AppStrings.ErrorUnauthorized;
                            doReturnToWelcome = true;
                            break;
                        case HttpStatusCode.NotFound:
                            message = AppStrings.ErrorNotFound;
                            break;
                        default:
                            message = AppStrings.ErrorGetResource;
                            break;
                    }

                    MetricsManager.TrackEvent("LoadResourceError", new Dictionary<string, string> { { "Serial", serial }, { "Message", message } });

                    if (doReturnToWelcome)
                    {
                        ReturnToWelcome(Settings, message);
                    }
                    else
                    {
                        Error?.Invoke(this, message);
                    }
                    return;
                }

                Error?.Invoke(this, $"An error occured getting the resource. Exception: {ex.Message}");
            }
            finally
            {
                // Runs on every path after the wait succeeded, including the early IsLoading
                // return, so the semaphore is released each time.
                IsLoading = false;
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Clears the navigation stack before showing the results, passing the androidOnly flag to
        /// the base helper.
        /// </summary>
        public ICommand GoToMainCommand => _goToMainCommand = _goToMainCommand ?? new MvxCommand(() => ClearStackAndShowViewModel<ValidationResultCollectionViewModel>(androidOnly: true));

        public ICommand GoToLogCommand => _goToLogCommand = _goToLogCommand ?? new MvxCommand(() => ShowViewModel<LogViewModel>());


        public ICommand GoToChangeApiCommand => _goToChangeApiCommand = _goToChangeApiCommand ?? new MvxCommand(() => ShowViewModel<DeveloperViewModel>());


        public ICommand GoToSettingsCommand => _goToSettingsCommand = _goToSettingsCommand ?? new MvxCommand(() => ShowViewModel<SettingsViewModel>());

        /// <summary>
        /// Public wrapper around Service.GetSerialFromUrl, used here for the prefixed navigation
        /// serial.
        /// </summary>
        public string CleanSerial(string serial)
        {
            return Service.GetSerialFromUrl(serial);
        }

        /// <summary>
        /// Fetches user info only once, because a stored userId skips the call. On success the
        /// email, display name and userId are saved, with userId written last, so its presence
        /// means the other two writes were made first. A null user or an exception stores nothing,
        /// and the exception is logged as a warning, so the lookup runs again next time.
        /// </summary>
        public async Task DoLoadUserCommand(CancellationToken token = default)
        {
            if (Settings.Contains("userId"))
            {
                Mvx.Trace("Already have user, skipping fetching...");
                return;
            }

            try
            {
                Mvx.Trace("Fetching user info...");
                var user = await Service.GetUserInfoAsync(token).NotOnCapturedContext();
                if (user != null)
                {
                    Mvx.Trace("Got user: '{0}', '{1}'", user.DisplayName, user.Email);
                    Settings.AddOrUpdateValue("email", user.Email);
                    Settings.AddOrUpdateValue("displayname", user.DisplayName);
                    Settings.AddOrUpdateValue("userId", user.Id);
                }
            }
            catch (Exception ex)
            {
                Mvx.Trace(MvxTraceLevel.Warning, "Loading user info failed: {0}", ex);
            }
        }
    }
}
