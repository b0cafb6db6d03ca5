/*
 * Starts a login, calling back with a string or a cancel reason plus string.
 */
using PRIROLOR.SSO.Core;
using System;

namespace PRIROLOR.SSO.MvxPlugin.Interfaces
{
    public interface ILoginTask
    {
        void LogIn(LoginOptions options, Action<string> onLoggedIn, Action<CancelReason, string> onCancelled);
    }
}
