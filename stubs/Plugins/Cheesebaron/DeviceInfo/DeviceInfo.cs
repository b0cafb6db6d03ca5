/* Stand-in for Cheesebaron.MvxPlugins.DeviceInfo (not served here): what the app asks about the
 * device it runs on, read from this machine. Manufacturer and hardware come from the firmware's
 * DMI table where the system exposes it, falling back on the operating system and architecture;
 * the firmware version is the operating system's description; the device id is the machine id
 * where there is one, else a Guid derived from the machine name. */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Cheesebaron.MvxPlugins.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Manufacturer { get; }

        string Name { get; }

        string HardwareVersion { get; }

        string FirmwareVersion { get; }

        string DeviceId { get; }
    }

    public class MachineDeviceInfo : IDeviceInfo
    {
        private const string DmiFolder = "/sys/class/dmi/id";

        private readonly Lazy<string> _manufacturer;
        private readonly Lazy<string> _hardwareVersion;
        private readonly Lazy<string> _deviceId;

        public MachineDeviceInfo()
        {
            _manufacturer = new Lazy<string>(() => ReadDmi("sys_vendor") ?? ReadDmi("board_vendor") ?? OperatingSystemName());
            _hardwareVersion = new Lazy<string>(() => ReadDmi("product_name") ?? RuntimeInformation.OSArchitecture.ToString());
            _deviceId = new Lazy<string>(ReadDeviceId);
        }

        public string Manufacturer => _manufacturer.Value;

        public string Name => Environment.MachineName;

        public string HardwareVersion => _hardwareVersion.Value;

        public string FirmwareVersion => RuntimeInformation.OSDescription;

        public string DeviceId => _deviceId.Value;

        private static string OperatingSystemName()
        {
            var description = RuntimeInformation.OSDescription.Trim();
            var space = description.IndexOf(' ');
            return space > 0 ? description.Substring(0, space) : description;
        }

        private static string ReadDmi(string name)
        {
            return ReadFirstLine(Path.Combine(DmiFolder, name));
        }

        private static string ReadDeviceId()
        {
            var machineId = ReadFirstLine("/etc/machine-id") ?? ReadFirstLine("/var/lib/dbus/machine-id");
            if (machineId != null)
            {
                return machineId;
            }

            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString("N");
            }
        }

        private static string ReadFirstLine(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                using (var reader = new StreamReader(path))
                {
                    var line = reader.ReadLine()?.Trim();
                    return string.IsNullOrEmpty(line) ? null : line;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
