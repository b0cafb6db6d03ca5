/*
 * Launches LogonActivity for a result with the login options packed into intent extras, then turns
 * the activity's result into one of two callbacks. LogIn stores the callbacks in fields and starts
 * the activity. ProcessMvxIntentResult later matches the same request code and reads the result's
 * extras. It then calls either the success callback with the auth result or the cancel callback
 * with a reason and message.
 */
using Android.App;
using Android.Content;

using PRIROLOR.SSO.Core;
using PRIROLOR.SSO.Droid;
using PRIROLOR.SSO.MvxPlugin.Interfaces;

using MvvmCross.Platform;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Droid.Views;
using MvvmCross.Platform.UI;

using System;

namespace PRIROLOR.SSO.MvxPlugin.Droid
{
    [Preserve(AllMembers = true)]
    public class LoginTask : MvxAndroidTask, ILoginTask
    {
        /// <summary>
        /// Callbacks from the latest LogIn call; a later call replaces them, so only the last
        /// caller is notified.
        /// </summary>
        private Action<string> _onLoggedIn;
        private Action<CancelReason, string> _assumeCancelled;

        /// <summary>
        /// Tags results from this task's activity; ProcessMvxIntentResult reacts only to results
        /// carrying this code.
        /// </summary>
        private const int LoginRequestCode = 1578;

        public void LogIn(LoginOptions options, 
            Action<string> onLoggedIn,
            Action<CancelReason, string> onCancelled)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            var context = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;

            // Stored before launching so they are available when the result arrives through
            // ProcessMvxIntentResult.
            _onLoggedIn = onLoggedIn;
            _assumeCancelled = onCancelled;

            Intent intent = new Intent(context, typeof(LogonActivity));
            intent.PutExtra("bk_logon_url", options.LoginUrl);
            intent.PutExtra("bk_logout_url", options.LogoutUrl);
            intent.PutExtra("bk_callback_url", options.CallbackUrl);
            intent.PutExtra("bk_title", options.Title);
            if (options.BackgroundColor != null)
            {
                MvxColor color = options.BackgroundColor;
                // Packed as #AARRGGBB with two uppercase hex digits per channel, e.g. A=255, R=16,
                // G=32, B=48 gives "#FF102030"; with no colour the extra is never set.
                string colorHexValue = $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
                intent.PutExtra("bk_background_color", colorHexValue);
            }

            StartActivityForResult(LoginRequestCode, intent);
        }

        protected override void ProcessMvxIntentResult(MvxIntentResultEventArgs result)
        {
            if (result.RequestCode == LoginRequestCode)
            {
                if (result.ResultCode == Result.Ok)
                {
                    string authResult = result.Data.GetStringExtra("bk_auth_result_url");
                    // A successful result whose URL extra is missing or empty is reported as a
                    // LoginError cancellation instead.
                    if (!string.IsNullOrEmpty(authResult))
                    {
                         _onLoggedIn?.Invoke(authResult);
                         return;
                    }
                    else
                    {
                        Cancelled(CancelReason.LoginError, "Token is empty");
                    }
                }
                else if (result.ResultCode == Result.Canceled)
                {
                    if (result.Data == null)
                    {
                        // A cancelled result carrying no data gives no reason, so it is reported
                        // as UnknownError.
                        Cancelled(CancelReason.UnknownError, "Unknown error");
                    }
                    else
                    {
                        // A missing code falls back to Other; the int is cast to CancelReason as
                        // is, and the message may be null.
                        var cancelReason = (CancelReason)result.Data.GetIntExtra("bk_logon_cancel_code", (int)CancelReason.Other);
                        string message = result.Data.GetStringExtra("bk_logon_cancel_message");
                        Cancelled(cancelReason, message);
                    }
                }
            }

            // Reached for other request codes and for every path except success, which returns
            // first.
            base.ProcessMvxIntentResult(result);
        }

        private void Cancelled(CancelReason reason, string message)
        {
               _assumeCancelled?.Invoke(reason, message);
        }
    }
}
