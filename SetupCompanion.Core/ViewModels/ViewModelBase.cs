/*
 * Base class for screens that need the app version, settings and the setup client service. It
 * provides a version label built from these values, navigation helpers that clear the back stack,
 * and a logout path that deletes stored session values and returns to the welcome screen.
 */
using System.Collections.Generic;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{

    public abstract class ViewModelBase : SimpleViewModel
    {
        protected ViewModelBase(IAppVersion appVersion, ISettings settings, INmtSetupClientService service)
        {
            AppVersion = appVersion;
            Settings = settings;
            Service = service;
        }

        protected IAppVersion AppVersion { get; }
        public ISettings Settings { get; }
        protected INmtSetupClientService Service { get; }

        /// <summary>
        /// Reads the "api" setting and falls back to "Prod" when it is absent.
        /// </summary>
        public string Environment => Settings.GetValue("api", "Prod");

        public string GetBuildConfiguration()
        {
            return "R";
        }

        public string Version => AppVersion.AppVersion;

        /// <summary>
        /// For example, a Version of 1.4 and an Environment of Prod give the localized Version
        /// label, then "1.4R - Prod".
        /// </summary>
        public string FullVersion => $"{AppStrings.Version} {Version}{GetBuildConfiguration()} - {Environment}";

        protected void ClearStackAndShowViewModel<TViewModel>(bool androidOnly = false) where TViewModel : IMvxViewModel
        {
            // Puts the ClearStack flag in the presentation bundle for the presenter to read; its
            // value is "droid" when androidOnly is set and empty otherwise.
            var bundle =
                new MvxBundle(new Dictionary<string, string>
                {
                    {PresentationBundleFlagKeys.ClearStack, androidOnly ? "droid" : ""},
                });
            ShowViewModel<TViewModel>(null, bundle);
        }
        
        protected void ClearStackAndShowViewModel<TViewModel>(object navigationObject, bool androidOnly = false) where TViewModel : IMvxViewModel
        {
            var bundle =
                new MvxBundle(new Dictionary<string, string>
                {
                    {PresentationBundleFlagKeys.ClearStack, androidOnly ? "droid" : ""},
                });
            ShowViewModel<TViewModel>(navigationObject, bundle);
        }

        /// <summary>
        /// Deletes the session keys from the settings object passed in, not necessarily
        /// this.Settings, and logs out the service before navigating. A non-empty message is passed
        /// to the welcome screen as a parameter named message; an empty or null message sends no
        /// parameter.
        /// </summary>
        protected void ReturnToWelcome(ISettings settings, string message)
        {
            settings.DeleteValue("token");
            settings.DeleteValue("expiry");
            settings.DeleteValue("email");
            settings.DeleteValue("displayname");
            settings.DeleteValue("userId");
            Service.LogOut();
            if (string.IsNullOrEmpty(message))
            {
                ClearStackAndShowViewModel<WelcomeViewModel>();
            }
            else
            {
                ClearStackAndShowViewModel<WelcomeViewModel>(new
                {
                    message
                });
            }
        }
    }

}
