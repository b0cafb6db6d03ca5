/*
 * Drives the welcome screen: it starts the single sign-on login in a web view, handles its result,
 * and moves to the scan screen once a token is stored. DoLoginCommand builds the login URL for the
 * host chosen by the "api" setting. OnLoggedIn parses the callback query into token, expiry and
 * scheme settings, then loads user info on a background task before navigating. OnCancelled and
 * Init feed Error and SslError, which also gate access to the developer screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Input;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using PRIROLOR.SSO.Core;
using PRIROLOR.SSO.MvxPlugin;
using PRIROLOR.SSO.MvxPlugin.Interfaces;
using Cheesebaron.MvxPlugins.DeviceInfo;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using HockeyApp;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using SetupCompanion.Core.Extensions;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    public class WelcomeViewModel : ViewModelBase
    {
        private readonly IDeviceInfo _deviceInfo;
        private MvxCommand _loginCommand;
        private MvxCommand _goToChangeApiCommand;
        private string _error;
        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public ICommand LoginCommand
        {
            get
            {
                _loginCommand = _loginCommand ?? new MvxCommand(DoLoginCommand);
                return _loginCommand;
            }
        }
        private string _description;
        private string _buttonText;
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }
        public string ButtonText
        {
            get
            {
                // Recomputed on each read, so the label follows the current "api" setting; a
                // non-"Prod" value such as "Test" gives "<label> - Test".
                var api = GetApi();

                var suffix = api == "Prod" ? "" : " - "+api;
                return $"{_buttonText}{suffix}";
            }
            set
            {
                _buttonText = value;
                RaisePropertyChanged(() => ButtonText);
            }
        }

        private bool _sslError;
        public bool SslError
        {
            get => _sslError;
            set
            {
                _sslError = value;
                RaisePropertyChanged(() => SslError);
            }
        }

        /// <summary>
        /// Lets the navigating view model pass an error message to show on arrival.
        /// </summary>
        public void Init(string message)
        {
            Error = message;
        }

        public WelcomeViewModel(ISettings settings, IDeviceInfo deviceInfo, IAppVersion appVersion, INmtSetupClientService service)
            : base(appVersion, settings, service)
        {
            ButtonText = AppStrings.LogIn;
            _deviceInfo = deviceInfo;
            Description = AppStrings.AppDescription;
        }

        private void DoLoginCommand()
        {
            MetricsManager.TrackEvent("Login");
            Mvx.TaggedTrace(
                nameof(WelcomeViewModel),
                $"{nameof(DoLoginCommand)}() called.");

            // The "api" setting picks which host's login, logout and callback URLs are used.
            var api = GetApi();
            var hostDefinition = Constants.HostDefinitions[api];
            try
            {
                var loginTask = Mvx.Resolve<ILoginTask>();

                var manufacturer = _deviceInfo.Manufacturer;
                var model = _deviceInfo.Name;
                var hardwareVersion = _deviceInfo.HardwareVersion;
                var firmware = _deviceInfo.FirmwareVersion;
                var deviceId = _deviceInfo.DeviceId;

                // The device description is Base64-encoded and then URL-encoded so spaces and
                // parentheses survive as a single query value.
                var clientInfo = $"Monitor Setup on {manufacturer} {model} {hardwareVersion} ({firmware})";
                
                var encoded = System.Net.WebUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(clientInfo)));
                var url = hostDefinition.LoginUrl;

                // Appends with "&" when the login URL already has a query string, otherwise starts
                // one with "?".
                var separator = url.IndexOf('?') > 0 ? "&" : "?";

                url += $"{separator}clientInfo={encoded}";
                url += $"&clientid={deviceId}";
                url += "&appKey=YOUR_APP_KEY";


                // LogIn reports through the callbacks rather than a return value: OnLoggedIn with
                // the callback response, or OnCancelled with a reason.
                loginTask.LogIn(new LoginOptions(url, hostDefinition.LogoutUrl, hostDefinition.CallbackUrl) { Title="Login" }, OnLoggedIn, OnCancelled);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                MetricsManager.TrackEvent("LoginFailed", new Dictionary<string, string> { ["Exception"] = exc.ToString() });
                Mvx.TaggedTrace(nameof(WelcomeViewModel), exc.ToString());
            }
        }

        /// <summary>
        /// A user cancellation leaves Error and SslError unchanged; any other reason shows its
        /// message, and SslError is set only for an SSL failure.
        /// </summary>
        private void OnCancelled(CancelReason reason, string message)
        {
            if (reason == CancelReason.UserCanceled)
            {
                return;
            }
            SslError = reason == CancelReason.SslError;

            Error = message;
        }

        private void OnLoggedIn(string response)
        {
            // An existing token means a login was already handled, so a repeated callback is
            // ignored and navigation is not started again.
            if (Settings.Contains("token"))
            {
                // Already got a token
                return;
            }

            if (!string.IsNullOrEmpty(response))
            {
                // The response is read as query parameters; "error", "token", "expiry" and
                // "scheme" are each handled independently, so an error can be shown while a token
                // is still stored.
                var data = response.ParseQueryString();
                if (data.ContainsKey("error"))
                {
                    var error = data["error"];
                    Error = $"Got error: {error}";
                }

                if (data.ContainsKey("token"))
                {
                    var token = data["token"];
                    if (!string.IsNullOrEmpty(token))
                    {
                        Settings.AddOrUpdateValue("token", token);
                    }
                    else
                    {
                        Error = "No token returned";
                    }
                }

                if (data.ContainsKey("expiry"))
                {
                    var date = data["expiry"];
                    if (!string.IsNullOrEmpty(date))
                    {
                        // Expiry must be in the sortable "s" format, for example
                        // 2030-01-31T12:00:00, and is stored marked as UTC.
                        DateTime.TryParseExact(date, "s", CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal, out var parsedExpiry);
                        var expires = DateTime.SpecifyKind(parsedExpiry, DateTimeKind.Utc);
                        Settings.AddOrUpdateValue("expiry", expires);
                    }
                }

                if (data.ContainsKey("scheme"))
                {
                    var scheme = data["scheme"];
                    if (!string.IsNullOrEmpty(scheme))
                    {
                        Settings.AddOrUpdateValue("scheme", scheme);
                    }
                }
            }

            var hasToken = Settings.Contains("token");
            Mvx.Trace("Has Token: {0}", hasToken);

            if (hasToken && Settings.GetValue<string>("token") != null)
            {
                // User info is loaded off the UI thread; navigation then returns to the main
                // thread and clears the back stack, so the welcome screen cannot be returned to.
                System.Threading.Tasks.Task.Run(() => DoLoadUserCommand()).ContinueWith(t =>
                {
                    // DoLoadUserCommand logs and swallows failures inside its try block, so a
                    // failed user fetch still leads to the scan screen.
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        return;
                    }
                    MetricsManager.TrackEvent("LoggedIn");
                    InvokeOnMainThread(() => ClearStackAndShowViewModel<ScanViewModel>());
                });
            }
        }

        public async System.Threading.Tasks.Task DoLoadUserCommand(System.Threading.CancellationToken token = default)
        {
            // A stored "userId" means user details were saved by an earlier run, so no request is
            // made.
            if (Settings.Contains("userId"))
            {
                Mvx.Trace("Already have user, skipping fetching...");
                return;
            }
            
            try
            {
                Mvx.Trace("Fetching user info...");
                var userInfo = await Service.GetUserInfoAsync(token).NotOnCapturedContext();


                if (userInfo != null)
                {
                    Mvx.Trace("Got user: '{0}', '{1}'", userInfo.DisplayName, userInfo.Email);
                    // Email, display name and id are saved together and only when the API returns
                    // a user.
                    Settings.AddOrUpdateValue("email", userInfo.Email);
                    Settings.AddOrUpdateValue("displayname", userInfo.DisplayName);
                    Settings.AddOrUpdateValue("userId", userInfo.Id);
                }
            }
            catch (Exception exc)
            {
                Mvx.Trace(MvvmCross.Platform.Platform.MvxTraceLevel.Warning, "Loading user info failed: {0}", exc);
            }
        }

        public ICommand GoToChangeApiCommand
        {
            get
            {
                _goToChangeApiCommand = _goToChangeApiCommand ?? new MvxCommand(DoGoToChangeApiCommand);
                return _goToChangeApiCommand;
            }
        }

        private void DoGoToChangeApiCommand()
        {
            var api = GetApi();
            // && binds before ||, so this opens the developer screen when a non-Prod api is
            // selected or after an SSL error, letting the user switch hosts.
            if (!string.IsNullOrEmpty(api) && api != "Prod" || SslError)
            {
                ShowViewModel<DeveloperViewModel>();
            }

        }

        /// <summary>
        /// "Prod" is the default when no api has been chosen.
        /// </summary>
        private string GetApi()
        {
            return Settings.GetValue<string>("api", "Prod");
        }
    }
}
