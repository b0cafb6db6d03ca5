using System;
using System.Collections.Generic;

namespace SetupCompanion.Core
{
    public class HostDefinition
    {
        public string ApiHost { get; set; }
        public string LoginUrl { get; set; }
        public string LogoutUrl { get; set; }
        public string CallbackUrl { get; set; }
    }

    public static class Constants
    {
        /// <summary>
        /// The API environments by the name that the "api" setting holds. "Local" is a server on this
        /// machine, whose host and port the environment variable NMTSETUP_LOCAL_HOST gives.
        /// </summary>
        public static readonly Dictionary<string, HostDefinition> HostDefinitions = new Dictionary<string, HostDefinition>
        {
            ["Prod"] = Define("nmtsetup.example", "login.example"),
            ["Dev"] = Define("nmtsetup-dev.example", "login-dev.example"),
            ["Local"] = Define(LocalHost, LocalHost)
        };

        private static string LocalHost => Environment.GetEnvironmentVariable("NMTSETUP_LOCAL_HOST") ?? "localhost:5443";

        private static HostDefinition Define(string apiHost, string loginHost)
        {
            return new HostDefinition
            {
                ApiHost = apiHost,
                LoginUrl = $"https://{loginHost}/sso/login",
                LogoutUrl = $"https://{loginHost}/sso/logout",
                CallbackUrl = $"https://{loginHost}/sso/callback"
            };
        }
    }
}
