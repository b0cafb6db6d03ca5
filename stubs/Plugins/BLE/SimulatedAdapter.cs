/* Stand-in for Plugin.BLE's adapter (not served here, and there is no Bluetooth radio): a simulated
 * adapter with simulated VMT boxes (SimulatedVmt) in range. Their serials are the environment variable
 * SETUPCOMPANION_VMT_SERIAL, comma separated (4450001 when it is not set); a serial with a leading '!'
 * is a box that a scan hears but that cannot be connected, as at the edge of range. A scan raises
 * DeviceDiscovered for each box, in that order, with new device handles, then ScanTimeoutElapsed
 * after ScanTimeout ms unless its cancellation token ends it first. Disconnecting a connected device
 * raises DeviceDisconnected; LoseConnections drops every connection with DeviceConnectionLost, as a
 * link loss does. GATT calls on a device that is not connected fail. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Simulated
{
    public class SimulatedAdapter : IAdapter
    {
        public const string EnvironmentVariable = "SETUPCOMPANION_VMT_SERIAL";

        private readonly List<SimulatedDevice> _connected = new List<SimulatedDevice>();

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public event EventHandler ScanTimeoutElapsed;

        public int ScanTimeout { get; set; } = 10000;

        public ScanMode ScanMode { get; set; }

        public List<SimulatedVmt> Vmts { get; } = (Environment.GetEnvironmentVariable(EnvironmentVariable) ?? "")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(serial => serial.Trim()).DefaultIfEmpty("4450001")
            .Select(serial => new SimulatedVmt(serial.TrimStart('!'), serial.StartsWith("!"))).ToList();

        public void LoseConnections()
        {
            foreach (var device in Drop(null))
            {
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs(device));
            }
        }

        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            foreach (var vmt in Vmts)
            {
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs(new SimulatedDevice(this, vmt)));
            }

            try
            {
                await Task.Delay(ScanTimeout, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
        }

        public Task ConnectToDeviceAsync(IDevice device)
        {
            var simulated = Own(device);
            if (simulated.Vmt.Unreachable)
            {
                // A box marked unreachable makes this stub throw InvalidOperationException.
                // Plugin.BLE's adapter reports a failed connection with DeviceConnectionException
                // instead, so a catch written for that type misses this case.
                throw new InvalidOperationException($"{device.Name} is out of range");
            }

            lock (_connected)
            {
                if (!_connected.Contains(simulated))
                {
                    _connected.Add(simulated);
                }
            }

            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (Drop(Own(device)).Count > 0)
            {
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
            }

            return Task.CompletedTask;
        }

        internal bool IsConnected(SimulatedDevice device)
        {
            lock (_connected)
            {
                return _connected.Contains(device);
            }
        }

        /// <summary>Drops the device's connection (every connection for null); returns the devices that were connected.</summary>
        internal List<SimulatedDevice> Drop(SimulatedDevice device)
        {
            lock (_connected)
            {
                var dropped = _connected.FindAll(connected => device == null || connected == device);
                _connected.RemoveAll(dropped.Contains);
                return dropped;
            }
        }

        private SimulatedDevice Own(IDevice device)
        {
            var simulated = device as SimulatedDevice ?? throw new ArgumentException("Not a device of this adapter", nameof(device));
            return simulated.IsDisposed ? throw new ObjectDisposedException(device.Name) : simulated;
        }
    }

    internal class SimulatedDevice : IDevice
    {
        public SimulatedDevice(SimulatedAdapter adapter, SimulatedVmt vmt)
        {
            Adapter = adapter;
            Vmt = vmt;
        }

        public SimulatedAdapter Adapter { get; }

        public SimulatedVmt Vmt { get; }

        public bool IsDisposed { get; private set; }

        public string Name => Vmt.Name;

        public Task<IService> GetServiceAsync(Guid id)
        {
            EnsureConnected();
            return Task.FromResult<IService>(Vmt.HasService(id) ? new SimulatedService(this, id) : null);
        }

        public void EnsureConnected()
        {
            if (!Adapter.IsConnected(this))
            {
                throw new InvalidOperationException($"{Name} is not connected");
            }
        }

        public void Dispose()
        {
            Adapter.Drop(this);
            IsDisposed = true;
        }
    }

    internal class SimulatedService : IService
    {
        private readonly SimulatedDevice _device;
        private readonly Guid _id;

        public SimulatedService(SimulatedDevice device, Guid id)
        {
            _device = device;
            _id = id;
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            _device.EnsureConnected();
            var access = _device.Vmt.AccessOf(_id, id);
            return Task.FromResult<ICharacteristic>(access == 0 ? null : new SimulatedCharacteristic(_device, id, access));
        }
    }

    internal class SimulatedCharacteristic : ICharacteristic
    {
        private readonly SimulatedDevice _device;
        private readonly int _access;

        public SimulatedCharacteristic(SimulatedDevice device, Guid uuid, int access)
        {
            _device = device;
            Uuid = uuid;
            _access = access;
        }

        public Guid Uuid { get; }

        public bool CanRead => (_access & SimulatedVmt.Read) != 0;

        public CharacteristicPropertyType Properties => CanRead ? CharacteristicPropertyType.Read : 0;

        public Task<byte[]> ReadAsync()
        {
            _device.EnsureConnected();
            return CanRead ? Task.FromResult(_device.Vmt.ReadValue(Uuid)) : throw new InvalidOperationException($"Characteristic {Uuid} cannot be read");
        }

        public Task<bool> WriteAsync(byte[] data)
        {
            _device.EnsureConnected();
            // This stub returns false when the characteristic lacks the Write bit or the data is
            // null. Plugin.BLE's characteristic throws in those cases: InvalidOperationException
            // for a characteristic that cannot be written and ArgumentNullException for null data.
            return Task.FromResult((_access & SimulatedVmt.Write) != 0 && _device.Vmt.WriteValue(Uuid, data));
        }
    }
}
