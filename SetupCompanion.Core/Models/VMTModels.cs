/*
 * Holds the editable settings and live status of one connected Bluetooth device for binding. The
 * on/off setters push each real change to IVMTService at once. The text fields re-run their
 * validation on every assignment and store any message in a matching Error property, and
 * AreFieldsValid later gathers these messages. Mode is the only stored network choice, and Dhcp
 * and Static are derived from it. Also included are the JSON shapes for a scanned Wi-Fi network
 * and a list of them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.Models
{
    public class VMTDeviceViewModel : MvxViewModel
    {
        /// <summary>
        /// The service that the toggle setters call; it is injected through the constructor and
        /// never replaced.
        /// </summary>
        private readonly IVMTService _service;
        private int _batteryPercentage;
        private bool _cellularEnable;
        private int _cellularSignalStrength;

        private string _connectionStatus;
        private bool _ledEnable;
        private string _macAddress;
        private string _mode;
        private string _password;
        private string _passwordError;
        private bool _powerButtonEnable;
        private string _softwareVersion;
        private string _ssid;
        private string _ssidError;
        private string _staticGateway;
        private string _staticGatewayError;
        private string _staticIp;
        private string _staticIpError;
        private string _staticNameservers;
        private string _staticNameserversError;
        private string _staticNetmask;
        private string _staticNetmaskError;
        private bool _wifiEnabled;
        private int _wifiSignalStrength;
        private bool _cellularReady;
        private bool _cellularPinRequired;
        private string _cellularOperator;
        private string _cellularCurrentApn;
        private string _cellularApn;
        private int _cellularPing;

        public VMTDeviceViewModel(IVMTService service)
        {
            // Makes property-change notifications fire on the UI thread, so setters called from
            // background threads still update bindings.
            ShouldAlwaysRaiseInpcOnUserInterfaceThread(true);
            _service = service;
        }

        public IDevice BleDevice { get; set; }
        public string Serial { get; set; }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            // The field stores the converted human-readable text, so the getter never returns the
            // raw value that was assigned.
            set => SetProperty(ref _connectionStatus, WifiStatusStrings.ToHumanReadable(value));
        }

        public string SoftwareVersion
        {
            get => _softwareVersion;
            set => SetProperty(ref _softwareVersion, value);
        }

        public bool WifiEnabled
        {
            get => _wifiEnabled;
            set
            {
                // SetProperty returns true only when the value changed, so the service hears only
                // real changes, whether they come from a binding or from code.
                if (SetProperty(ref _wifiEnabled, value))
                    _service.SetWifiEnabled(value);
            }
        }

        public string MacAddress
        {
            get => _macAddress;
            set => SetProperty(ref _macAddress, value);
        }

        public string Mode
        {
            get => _mode;
            set
            {
                // Dhcp and Static are computed from Mode, so their bindings are told to refresh
                // whenever Mode changes.
                if (SetProperty(ref _mode, value))
                {
                    RaisePropertyChanged(() => Dhcp);
                    RaisePropertyChanged(() => Static);
                }
            }
        }

        public bool Dhcp
        {
            // Any Mode other than these two strings, null included, leaves both Dhcp and Static
            // false.
            get => Mode == "dhcp";
            // Setting Dhcp to false selects static, and setting Static to false selects dhcp, so
            // the two behave like a radio pair.
            set => Mode = value ? "dhcp" : "static";
        }

        public bool Static
        {
            get => Mode == "static";
            set => Mode = value ? "static" : "dhcp";
        }

        public string Password
        {
            get => _password;
            set
            {
                // Validation runs on every assignment, even when the value did not change.
                SetProperty(ref _password, value);
                ValidatePassword();
            }
        }

        public string PasswordError
        {
            get => _passwordError;
            set => SetProperty(ref _passwordError, value);
        }

        public string Ssid
        {
            get => _ssid;
            set
            {
                SetProperty(ref _ssid, value);
                ValidateSsid();
            }
        }

        public string SsidError
        {
            get => _ssidError;
            set => SetProperty(ref _ssidError, value);
        }

        public string StaticGateway
        {
            get => _staticGateway;
            set
            {
                SetProperty(ref _staticGateway, value);
                // The error is recomputed on each set; an empty or malformed address yields a
                // message, and a valid one clears it.
                StaticGatewayError = GetIpError(value);
            }
        }

        public string StaticGatewayError
        {
            get => _staticGatewayError;
            set => SetProperty(ref _staticGatewayError, value);
        }

        public string StaticIp
        {
            get => _staticIp;
            set
            {
                SetProperty(ref _staticIp, value);
                StaticIpError = GetIpError(value);
            }
        }

        public string StaticIpError
        {
            get => _staticIpError;
            set => SetProperty(ref _staticIpError, value);
        }

        public string StaticNameservers
        {
            get => _staticNameservers;
            set
            {
                SetProperty(ref _staticNameservers, value);
                ValidateNameservers();
            }
        }

        public string StaticNameserversError
        {
            get => _staticNameserversError;
            set => SetProperty(ref _staticNameserversError, value);
        }

        public string StaticNetmask
        {
            get => _staticNetmask;
            set
            {
                SetProperty(ref _staticNetmask, value);
                StaticNetmaskError = GetIpError(value);
            }
        }

        public string StaticNetmaskError
        {
            get => _staticNetmaskError;
            set => SetProperty(ref _staticNetmaskError, value);
        }

        public int BatteryPercentage
        {
            get => _batteryPercentage;
            set
            {
                // BatteryPercentageString is derived from this value, for example 57 becomes
                // "57%", so its binding is refreshed alongside.
                if (SetProperty(ref _batteryPercentage, value))
                    RaisePropertyChanged(() => BatteryPercentageString);
            }
        }

        public string BatteryPercentageString => $"{BatteryPercentage}%";

        public bool LedEnable
        {
            get => _ledEnable;
            set
            {
                if (SetProperty(ref _ledEnable, value))
                    _service.SetLedEnabled(value);
            }
        }

        public bool PowerButtonEnable
        {
            get => _powerButtonEnable;
            set
            {
                if (SetProperty(ref _powerButtonEnable, value))
                    _service.SetPowerButtonEnabled(value);
            }
        }

        public int CellularSignalStrength
        {
            get => _cellularSignalStrength;
            set => SetProperty(ref _cellularSignalStrength, value);
        }

        public bool CellularEnable
        {
            get => _cellularEnable;
            set
            {
                if (SetProperty(ref _cellularEnable, value))
                    _service.SetCellularEnabled(value);
            }
        }

        public int WifiSignalStrength
        {
            get => _wifiSignalStrength;
            set => SetProperty(ref _wifiSignalStrength, value);
        }

        public bool CellularReady
        {
            get => _cellularReady;
            set => SetProperty(ref _cellularReady, value);
        }

        public bool CellularPinRequired
        {
            get => _cellularPinRequired;
            set => SetProperty(ref _cellularPinRequired, value);
        }

        public string CellularOperator
        {
            get => _cellularOperator;
            set => SetProperty(ref _cellularOperator, value);
        }

        public string CellularCurrentApn
        {
            get => _cellularCurrentApn;
            set
            {
                if (SetProperty(ref _cellularCurrentApn, value))
                    RaisePropertyChanged(() => CellularCurrentApnHuman);
            }
        }

        /// <summary>
        /// Wraps the converted APN in double quotes.
        /// </summary>
        public string CellularCurrentApnHuman => $"\"{CellularStringsHelpers.ApnToHumanReadable(CellularCurrentApn)}\"";

        public string CellularApn
        {
            get => _cellularApn;
            set => SetProperty(ref _cellularApn, value);
        }

        public int CellularPing
        {
            get => _cellularPing;
            set
            {
                if (SetProperty(ref _cellularPing, value))
                    RaisePropertyChanged(() => CellularPingString);
            }
        }

        /// <summary>
        /// Reads the backing field, for example 42 becomes "42 ms".
        /// </summary>
        public string CellularPingString => $"{_cellularPing} ms";

        private void ValidateSsid()
        {
            // An empty SSID is an error, and Length counts UTF-16 chars, so a 33-char SSID gets
            // the too-long message.
            if (string.IsNullOrEmpty(Ssid))
            {
                SsidError = AppStrings.WifiSsidEmpty;
                return;
            }

            if (Ssid.Length > 32)
            {
                SsidError = AppStrings.WifiSsidTooLong;
                return;
            }

            SsidError = null;
        }

        private void ValidatePassword()
        {
            // An empty password is accepted with no error; otherwise 8 to 63 chars are required,
            // so 7 or 64 chars give the length error.
            if (string.IsNullOrEmpty(Password))
            {
                PasswordError = null;
                return;
            }

            if (Password.Length < 8 || Password.Length > 63)
            {
                PasswordError = AppStrings.WifiPasswordLengthError;
                return;
            }

            PasswordError = null;
        }

        private static string GetIpError(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return AppStrings.WifiIpEmpty;
            if (!IsValidIPv4(ip)) return AppStrings.WifiIpInvalid;

            return null;
        }

        private void ValidateNameservers()
        {
            if (string.IsNullOrEmpty(StaticNameservers))
            {
                StaticNameserversError = AppStrings.WifiNameserversEmpty;
                return;
            }

            if (StaticNameservers.Contains(","))
            {
                var values = StaticNameservers.Split(',');
                var validValuesCount = 0;

                foreach (var value in values)
                    if (IsValidIPv4(value))
                        validValuesCount++;

                StaticNameserversError = validValuesCount == values.Length ? null : AppStrings.WifiNameserversError;

                return;
            }

            // With no comma, the whole string must be one address.
            if (!IsValidIPv4(StaticNameservers))
            {
                StaticNameserversError = AppStrings.WifiNameserversError;
                return;
            }

            StaticNameserversError = null;
        }

        private static bool IsValidIPv4(string ip)
        {
            var ipV4Check = new Regex(
                "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            return ipV4Check.IsMatch(ip);
        }

        /// <summary>
        /// Returns the first non-empty message, checking SSID before password. An Error property is
        /// set only once its field's setter has run, so a field that was never assigned does not
        /// block.
        /// </summary>
        public Tuple<bool, string> AreFieldsValid()
        {
            var error = new[] {SsidError, PasswordError}.FirstOrDefault(e => !string.IsNullOrEmpty(e));
            if (!string.IsNullOrEmpty(error))
                return new Tuple<bool, string>(false, error);

            // Static addressing fields count only in static mode, in the order nameservers,
            // gateway, netmask, IP; their errors are ignored under dhcp.
            if (Mode == "static")
            {
                error = new[] {StaticNameserversError, StaticGatewayError, StaticNetmaskError, StaticIpError}
                    .FirstOrDefault(e => !string.IsNullOrEmpty(e));

                if (!string.IsNullOrEmpty(error))
                    return new Tuple<bool, string>(false, error);
            }

            return new Tuple<bool, string>(true, null);
        }
    }

    /// <summary>
    /// JSON shape for one scanned Wi-Fi network, mapped to the lowercase keys security, ssid and
    /// signalstrength.
    /// </summary>
    public class VMTWifiInfo
    {
        [JsonProperty("security")]
        public string[] Security { get; set; }

        [JsonProperty("ssid")]
        public string Ssid { get; set; }

        [JsonProperty("signalstrength")]
        public int SignalStrength { get; set; }
    }

    /// <summary>
    /// It has no JsonProperty, so the array is read and written under its C# name.
    /// </summary>
    public class VMTWifiInfoCollection
    {
        public VMTWifiInfo[] WifiInfo { get; set; }
    }
}
