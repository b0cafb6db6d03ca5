/*
 * Holds the three URLs a login needs, which are required and fixed at construction, plus a display
 * title and background color the caller can set.
 */
using MvvmCross.Platform.UI;
using System;

namespace PRIROLOR.SSO.MvxPlugin
{
    [Preserve(AllMembers = true)]
    public class LoginOptions
    {
        public string LoginUrl { get; private set; }
        public string LogoutUrl { get; private set; }
        public string CallbackUrl { get; private set; }

        public LoginOptions(string loginUrl, string logoutUrl, string callbackUrl)
        {
            // Null and empty both throw ArgumentNullException, so a blank URL is rejected the same
            // way as a missing one.
            if(string.IsNullOrEmpty(loginUrl))
            {
                throw new ArgumentNullException(nameof(loginUrl));
            }
            if (string.IsNullOrEmpty(logoutUrl))
            {
                throw new ArgumentNullException(nameof(logoutUrl));
            }
            if (string.IsNullOrEmpty(callbackUrl))
            {
                throw new ArgumentNullException(nameof(callbackUrl));
            }

            LoginUrl = loginUrl;
            LogoutUrl = logoutUrl;
            CallbackUrl = callbackUrl;
        }

        public string Title { get; set; }
        /// <summary>
        /// Stays white unless the caller sets it, while Title has no default and stays null.
        /// </summary>
        public MvxColor BackgroundColor { get; set; } = MvxColors.White;
    }
}
