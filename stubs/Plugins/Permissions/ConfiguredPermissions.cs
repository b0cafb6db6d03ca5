/* Stand-in for the device's answer to Plugin.Permissions requests (not served here). A permission
 * is granted unless the configuration denies it. The configuration is the environment variable
 * SETUPCOMPANION_PERMISSIONS or, when that is not set, the setting "permissions" (through the
 * registered ISettings). Its text is a comma or semicolon separated list whose items are either a
 * status for every permission ("denied", "granted") or one permission's status ("Camera=denied");
 * later items win, so "denied,Location=granted" denies all but Location. The answer is read again
 * on every call, so a change takes effect at the next request. */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public class ConfiguredPermissions : IPermissions
    {
        public const string EnvironmentVariable = "SETUPCOMPANION_PERMISSIONS";
        public const string SettingKey = "permissions";

        private const string Tag = "Permissions";

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission));
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            // A device asks for a rationale only for a permission that it has refused before.
            return Task.FromResult(StatusOf(permission) != PermissionStatus.Granted);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions ?? Array.Empty<Permission>())
            {
                var status = StatusOf(permission);
                results[permission] = status;
                Mvx.TaggedTrace(Tag, "Requested {0}: {1}", permission, status);
            }

            return Task.FromResult(results);
        }

        /// <summary>The status the configuration gives the permission.</summary>
        public static PermissionStatus StatusOf(Permission permission)
        {
            return Parse(ReadConfiguration(), permission);
        }

        public static PermissionStatus Parse(string configuration, Permission permission)
        {
            var status = PermissionStatus.Granted;
            if (string.IsNullOrWhiteSpace(configuration))
            {
                return status;
            }

            foreach (var rawItem in configuration.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var item = rawItem.Trim();
                var equals = item.IndexOf('=');
                if (equals < 0)
                {
                    if (TryParseStatus(item, out var all))
                    {
                        status = all;
                    }
                    else
                    {
                        Mvx.TaggedWarning(Tag, "Ignoring unknown permission answer '{0}'", item);
                    }

                    continue;
                }

                var name = item.Substring(0, equals).Trim();
                var value = item.Substring(equals + 1).Trim();
                if (!Enum.TryParse<Permission>(name, true, out var named) || !TryParseStatus(value, out var one))
                {
                    Mvx.TaggedWarning(Tag, "Ignoring unknown permission answer '{0}'", item);
                    continue;
                }

                if (named == permission)
                {
                    status = one;
                }
            }

            return status;
        }

        private static bool TryParseStatus(string text, out PermissionStatus status)
        {
            return Enum.TryParse(text, true, out status) && Enum.IsDefined(typeof(PermissionStatus), status);
        }

        private static string ReadConfiguration()
        {
            var fromEnvironment = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (!string.IsNullOrWhiteSpace(fromEnvironment))
            {
                return fromEnvironment;
            }

            try
            {
                if (Mvx.TryResolve<ISettings>(out var settings) && settings != null && settings.Contains(SettingKey))
                {
                    return settings.GetValue<string>(SettingKey);
                }
            }
            catch (Exception e)
            {
                Mvx.TaggedWarning(Tag, "Could not read the permissions setting: {0}", e.Message);
            }

            return null;
        }
    }
}
