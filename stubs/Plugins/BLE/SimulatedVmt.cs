/* Stand-in for the monitor's VMT box, the Bluetooth LE device that VMTService configures (hardware,
 * not here). Its advertised name is "B&K 4450 S/N " and its serial, which SimulatedAdapter reads from
 * the environment variable SETUPCOMPANION_VMT_SERIAL. It has the GATT services and
 * characteristics that VMTService uses, in the formats it reads and writes: UTF-8 strings, one byte
 * 0/1 for bools, little-endian ints (one byte for the battery percentage and the 0-4 signal levels).
 * Values are kept in memory and writes are kept. As the box does, a write of 1 to the Wi-Fi reload
 * applies the stored enable, SSID and password to the connection status and signal strength; one to
 * the cellular reload applies the enable and APN to ready, operator, signal, current APN and ping; a
 * blink of the front panel is counted. */
using System;
using System.Collections.Generic;
using System.Text;

namespace Plugin.BLE.Simulated
{
    public class SimulatedVmt
    {
        internal const int Read = 1, Write = 2, ReadWrite = 3;

        private const string WifiEnable = "df1b28ab-d150-4033-9be1-91cade13c271", WifiReload = "8c3363e7-1c87-4535-8442-caff3a553fb2",
            WifiSsid = "1dbaf3ee-1e1d-484f-a5b1-58e635f6374d", WifiPassword = "5ed8466c-e8d7-422b-90c9-b99bcd6e2600",
            WifiStatus = "b7270038-3b84-46eb-87bf-f6f181bf71e8", WifiSignal = "01597702-559d-40ff-90f4-32479943164c",
            Blink = "71e410f1-0cc3-4e38-a5b8-cf709ad0f822", CellularEnable = "eedcc799-7768-7473-7172-545ccd2ad1de",
            CellularReload = "14e16bf2-38b2-461b-9513-80e8541a1a6a", CellularSignal = "ad091e7b-f57b-4c85-83dd-b98dabe1046a",
            CellularReady = "aa37c141-aebf-441b-b1ab-1ac75af55613", CellularOperator = "003ab329-b3d9-40b8-a171-d5042c5f23fb",
            CellularApn = "aa727dfb-fa3e-4ab0-a256-20883c908c70", CellularCurrentApn = "ba9e682d-ad89-4dc9-a4e9-e25d971f4f20",
            CellularPing = "aa727dfb-fa3e-4ab0-a256-20883c908c71";

        private readonly Dictionary<Guid, Dictionary<Guid, int>> _services = new Dictionary<Guid, Dictionary<Guid, int>>();
        private readonly Dictionary<Guid, byte[]> _values = new Dictionary<Guid, byte[]>();

        public SimulatedVmt(string serial, bool unreachable)
        {
            Serial = serial;
            Unreachable = unreachable;
            // Device information, battery: the Bluetooth SIG's standard services and characteristics.
            Add("0000180a-0000-1000-8000-00805f9b34fb", ("00002a25-0000-1000-8000-00805f9b34fb", Read, Text(Serial)),
                ("00002a28-0000-1000-8000-00805f9b34fb", Read, Text("2.1.0")));
            Add("0000180f-0000-1000-8000-00805f9b34fb", ("00002a19-0000-1000-8000-00805f9b34fb", Read, Level(87)));
            Add("e12e862a-e86f-4db8-8940-7d5c602267e4", (WifiEnable, ReadWrite, Flag(false)), (WifiReload, Write, null),
                ("efbd8f5f-5305-4fce-bdec-b837e9180258", Read, Text("02:44:50:00:00:01")),
                ("0782d6cc-ecb0-4765-a6e9-14ac206e6c50", ReadWrite, Text("dhcp")), (WifiSsid, ReadWrite, Text("")),
                (WifiPassword, Write, Text("")), ("16887d63-61ad-47a6-8869-bcb3b082f4a2", ReadWrite, Text("192.168.1.50")),
                ("be20bc19-2179-418d-b1e9-465a9c9b39b0", ReadWrite, Text("255.255.255.0")),
                ("f6b30eaf-1353-43a0-a7f5-f79bac77fbc7", ReadWrite, Text("192.168.1.1")),
                ("5e6e73f5-2512-48ac-9b6d-7f0266b350de", ReadWrite, Text("192.168.1.1")),
                (WifiStatus, Read, Text("not-connected")), (WifiSignal, Read, Level(0)));
            Add("cc1e9c6c-d0c0-43e3-84e8-27ed2545db1e", ("1ed6ef1d-1f38-46b7-af93-ae6596f0f8f8", ReadWrite, Flag(true)),
                ("bb370e3b-af84-42f1-a86c-b0ec434900e2", ReadWrite, Flag(true)), (Blink, Write, null));
            Add("ce1cc799-7768-7473-7172-545ccd2a9408", (CellularEnable, ReadWrite, Flag(false)), (CellularReload, Write, null),
                (CellularSignal, Read, Level(0)), (CellularReady, Read, Flag(false)),
                ("11686d09-7977-4111-b049-27318cf45578", Read, Flag(false)), (CellularOperator, Read, Text("")),
                (CellularApn, ReadWrite, Text("")), (CellularCurrentApn, Read, Text("")), (CellularPing, Read, BitConverter.GetBytes(0)));
        }

        public string Serial { get; }

        /// <summary>Whether connecting to the box fails although a scan hears it.</summary>
        public bool Unreachable { get; }

        public string Name => "B&K 4450 S/N " + Serial;

        /// <summary>How often the front panel was asked to blink.</summary>
        public int Blinks { get; private set; }

        internal bool HasService(Guid service) => _services.ContainsKey(service);

        /// <summary>The Read/Write bits of the service's characteristic, 0 when the service has no such characteristic.</summary>
        internal int AccessOf(Guid service, Guid characteristic)
        {
            return _services.TryGetValue(service, out var characteristics) && characteristics.TryGetValue(characteristic, out var access) ? access : 0;
        }

        internal byte[] ReadValue(Guid characteristic)
        {
            lock (_values)
            {
                return (byte[])_values[characteristic].Clone();
            }
        }

        internal bool WriteValue(Guid characteristic, byte[] data)
        {
            if (data == null)
            {
                return false;
            }

            lock (_values)
            {
                var one = data.Length > 0 && data[0] == 1;
                if (characteristic == Guid.Parse(WifiReload))
                {
                    if (one)
                    {
                        var ssid = Get(WifiSsid);
                        var password = Get(WifiPassword);
                        var status = !IsOn(WifiEnable) || ssid.Length == 0 ? "not-connected"
                            : password.Length < 8 || password.Length > 63 ? "error.invalid-key" : "connected";
                        Set(WifiStatus, Text(status));
                        Set(WifiSignal, Level(status == "connected" ? 3 : 0));
                    }
                }
                else if (characteristic == Guid.Parse(CellularReload))
                {
                    if (one)
                    {
                        var on = IsOn(CellularEnable);
                        var apn = on ? Get(CellularApn) : "";
                        Set(CellularReady, Flag(on));
                        Set(CellularOperator, Text(on ? "Simulated network" : ""));
                        Set(CellularSignal, Level(on ? 2 : 0));
                        Set(CellularCurrentApn, Text(apn));
                        Set(CellularPing, BitConverter.GetBytes(apn.Length > 0 ? 85 : 0));
                    }
                }
                else if (characteristic == Guid.Parse(Blink))
                {
                    Blinks += one ? 1 : 0;
                }
                else
                {
                    _values[characteristic] = (byte[])data.Clone();
                }
            }

            return true;
        }

        private void Add(string service, params (string Id, int Access, byte[] Value)[] characteristics)
        {
            var map = _services[Guid.Parse(service)] = new Dictionary<Guid, int>();
            foreach (var (id, access, value) in characteristics)
            {
                map[Guid.Parse(id)] = access;
                if (value != null)
                {
                    _values[Guid.Parse(id)] = value;
                }
            }
        }

        private string Get(string characteristic) => Encoding.UTF8.GetString(_values[Guid.Parse(characteristic)]);

        private bool IsOn(string characteristic) => _values[Guid.Parse(characteristic)] is { Length: > 0 } value && value[0] == 1;

        private void Set(string characteristic, byte[] value) => _values[Guid.Parse(characteristic)] = value;

        private static byte[] Text(string value) => Encoding.UTF8.GetBytes(value);

        private static byte[] Flag(bool value) => new[] { (byte)(value ? 1 : 0) };

        private static byte[] Level(int value) => new[] { (byte)value };
    }
}
