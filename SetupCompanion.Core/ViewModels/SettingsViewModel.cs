/*
 * Backs the settings screen with values kept in the ISettings store. Two toggles read and write
 * boolean keys and default to true when the key is unset. Login state, name and email are read
 * from keys written elsewhere, such as the user lookup in ScanViewModel. The commands open the
 * about and privacy screens, close this screen, log out through ReturnToWelcome, or call a
 * feedback callback supplied from outside.
 */
using System;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;
using HockeyApp;

namespace SetupCompanion.Core.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        public SettingsViewModel(ISettings settings, IAppVersion appVersion, INmtSetupClientService service) : base(appVersion, settings, service)
        {
        }

        /// <summary>
        /// A missing key reads as true. The setter stores the value before notifying, so a handler
        /// that re-reads the property sees the new value.
        /// </summary>
        public bool LocationEnabled
        {
            get => Settings.GetValue("location", true);
            set
            {
                Settings.AddOrUpdateValue("location", value);
                RaisePropertyChanged(() => LocationEnabled);
            }
        }

        public bool AnalyticsEnabled
        {
            get => Settings.GetValue("analytics", true);
            set
            {
                Settings.AddOrUpdateValue("analytics", value);
                RaisePropertyChanged(() => AnalyticsEnabled);
            }
        }

        /// <summary>
        /// True whenever a token key exists, whatever its value.
        /// </summary>
        public bool IsLoggedIn => Settings.Contains("token");

        /// <summary>
        /// Falls back to AppStrings.NotProvided until the display name has been stored.
        /// </summary>
        public string Name => Settings.GetValue("displayname", AppStrings.NotProvided);

        public string Email => Settings.GetValue("email", AppStrings.NotProvided);

        /// <summary>
        /// Taken from the device's local clock on every read.
        /// </summary>
        public string CurrentYear => DateTime.Now.Year.ToString();

        private MvxCommand _showAboutCommand;
        public ICommand ShowAboutCommand
        {
            get
            {
                _showAboutCommand = _showAboutCommand ?? new MvxCommand(DoShowAboutCommand);
                return _showAboutCommand;
            }
        }

        private void DoShowAboutCommand()
        {
            ShowViewModel<AppInfoViewModel>();
        }

        private MvxCommand _goBackCommand;
        public ICommand GoBackCommand
        {
            get
            {
                _goBackCommand = _goBackCommand ?? new MvxCommand(DoGoBackCommand);
                return _goBackCommand;
            }
        }

        private void DoGoBackCommand()
        {
            Close(this);
        }

        private MvxCommand _logoutCommand;
        public ICommand LogoutCommand
        {
            get
            {
                _logoutCommand = _logoutCommand ?? new MvxCommand(DoLogoutCommand);
                return _logoutCommand;
            }
        }

        /// <summary>
        /// Passes a null message, unlike the 401 path in ScanViewModel, which passes an error text.
        /// </summary>
        private void DoLogoutCommand()
        {
            ReturnToWelcome(Settings, null);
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
            ShowViewModel<PrivacyViewModel>();
        }

        /// <summary>
        /// Public field set from outside. When it is null, the command still records its metrics
        /// event but does nothing else.
        /// </summary>
        public Action FeedbackAction;

        private MvxCommand _feedbackCommand;
        public ICommand FeedbackCommand
        {
            get
            {
                _feedbackCommand = _feedbackCommand ?? new MvxCommand(DoFeedbackCommand);
                return _feedbackCommand;
            }
        }

        private void DoFeedbackCommand()
        {
            MetricsManager.TrackEvent("ShowFeedback");
            FeedbackAction?.Invoke();
        }
    }
}
