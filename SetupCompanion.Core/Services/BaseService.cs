/*
 * Builds the authenticated HttpClient shared by the API services and holds the messenger, device
 * info and settings they use. CreateHttpClient reads the stored "token" setting, so a login must
 * have stored it before any API call, and it adds a user agent built once from device info and
 * cached for later clients. GetHostDefinition maps the "api" setting to a host entry, and
 * GetSerialFromUrl turns a scanned oblavel-serial link into a bare serial.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Cheesebaron.MvxPlugins.DeviceInfo;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Plugins.Messenger;
using SetupCompanion.Core.Models;

namespace SetupCompanion.Core.Services
{
    public class BaseService
    {
        internal readonly IMvxMessenger Messenger;
        internal readonly IDeviceInfo DeviceInfo;
        internal readonly ISettings Settings;
        private readonly IAppVersion _appVersion;
        /// <summary>
        /// Built on the first CreateHttpClient call and reused for every later client, since device
        /// info does not change while the app runs.
        /// </summary>
        private ProductInfoHeaderValue _userAgent;

        public BaseService(IMvxMessenger messenger, IDeviceInfo deviceInfo, ISettings settings, IAppVersion appVersion)
        {
            Messenger = messenger;
            DeviceInfo = deviceInfo;
            Settings = settings;
            _appVersion = appVersion;
        }

        /// <summary>
        /// Returns a new client on each call; callers own it and decide when to dispose it.
        /// </summary>
        internal HttpClient CreateHttpClient()
        {
            var httpClient = new HttpClient();
            var token = Settings.GetValue<string>("token");

            // Throws before any header is set, so no client is ever handed out without an
            // Authorization header.
            if (token == null)
            {
                throw new Exception("Not authorized");
            }
            // Uses a custom authorization scheme name with the stored token as the parameter.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("SOLRALORAppAutV2", token);
            

            if (_userAgent == null)
            {
                _userAgent = GetUserAgent(DeviceInfo);
            }
            httpClient.DefaultRequestHeaders.UserAgent.Add(_userAgent);
            httpClient.DefaultRequestHeaders.Add("X-OBLAVEL-Version", _appVersion.AppVersion);

            // The invariant culture has an empty name, so in that case no Accept-Language header
            // is sent.
            var culture = System.Globalization.CultureInfo.CurrentCulture.Name;
            if (!string.IsNullOrEmpty(culture))
            {
                httpClient.DefaultRequestHeaders.AcceptLanguage.Add(
                    new StringWithQualityHeaderValue(culture));
            }

            return httpClient;
        }


        /// <summary>
        /// Produces product "NMTSetup-&lt;manufacturer&gt;" with version
        /// "&lt;hardware&gt;-&lt;firmware&gt;", for example manufacturer "Acme Corp" gives
        /// "NMTSetup-Acme-Corp".
        /// </summary>
        private static ProductInfoHeaderValue GetUserAgent(IDeviceInfo deviceInfo)
        {
            var firmware = deviceInfo.FirmwareVersion;
            var hardware = deviceInfo.HardwareVersion;
            var manufacturer = deviceInfo.Manufacturer;
            return new ProductInfoHeaderValue("NMTSetup-" + CleanString(manufacturer),
                CleanString(hardware) + "-" + CleanString(firmware));
        }

        /// <summary>
        /// Keeps letters and digits, turns each whitespace character into "-" and drops everything
        /// else, so "1.2 beta" becomes "12-beta"; this keeps the value within the characters a
        /// header token allows.
        /// </summary>
        private static string CleanString(string unclean)
        {
            var builder = new StringBuilder();
            foreach (var c in unclean)
            {
                if (char.IsLetterOrDigit(c))
                {
                    builder.Append(c);
                }

                if (char.IsWhiteSpace(c))
                {
                    builder.Append("-");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// The "api" setting wins when present; the environment argument is used only as the
        /// fallback setting value.
        /// </summary>
        internal HostDefinition GetHostDefinition(string environment = "Prod")
        {
            var api = Settings.GetValue("api", environment);
            return Constants.HostDefinitions[api];
        }

        public string GetSerialFromUrl(string url)
        {
            Messenger.Publish(new LoggingMessage(this)
            {
                Message = $"Extracting Serial from BaseUrl: {url}",
                Severity = LoggingSeverity.Info
            });

            if (string.IsNullOrEmpty(url))
            {
                var ex = new ArgumentNullException(nameof(url), "BaseUrl cannot be null or empty.");
                Messenger.Publish(new LoggingMessage(this)
                {
                    Message = "BaseUrl is null or empty",
                    Severity = LoggingSeverity.Error,
                    Exception = ex,
                    ShowAlert = true
                });

                throw ex;
            }

            // The string is escaped first so characters such as spaces in the serial do not make
            // the Uri constructor reject it.
            var uri = new Uri(Uri.EscapeUriString(url));
            if (uri.Scheme != "oblavel-serial")
            {
                throw new ArgumentOutOfRangeException(nameof(url), "BaseUrl does not have the correct scheme");
            }

            var apiVersion = uri.Host;
            string serial;

            // The host part carries the link format version; only "v1" is understood and anything
            // else throws FormatException.
            switch (apiVersion)
            {
                case "v1":
                    serial = uri.LocalPath.Substring(1);
                    break;

                default:
                    throw new FormatException("url version is not recognised");
            }

            return serial;
        }
    }
}
