/* Stand-in for Plugin.BLE's adapter (not served here, and there is no Bluetooth radio): a simulated
 * adapter with one simulated VMT box (SimulatedVmt) in range. A scan raises DeviceDiscovered for the
 * box when it is in range, with a new device handle, then ScanTimeoutElapsed after ScanTimeout ms
 * unless its cancellation token ends it first. Connecting needs the box in range; disconnecting a
 * connected device raises DeviceDisconnected; taking the box out of range (InRange false) drops its
 * connections with DeviceConnectionLost. GATT calls on a device that is not connected fail. */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Simulated
{
    public class SimulatedAdapter : IAdapter
    {
        private readonly List<SimulatedDevice> _connected = new List<SimulatedDevice>();
        private volatile bool _inRange = true;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public event EventHandler ScanTimeoutElapsed;

        public int ScanTimeout { get; set; } = 10000;

        public ScanMode ScanMode { get; set; }

        public SimulatedVmt Vmt { get; } = new SimulatedVmt();

        public bool InRange
        {
            get => _inRange;
            set
            {
                _inRange = value;
                if (!value)
                {
                    foreach (var device in Drop(null))
                    {
                        DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs(device));
                    }
                }
            }
        }

        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (_inRange)
            {
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs(new SimulatedDevice(this)));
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
            if (!_inRange)
            {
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
        public SimulatedDevice(SimulatedAdapter adapter)
        {
            Adapter = adapter;
        }

        public SimulatedAdapter Adapter { get; }

        public bool IsDisposed { get; private set; }

        public string Name => Adapter.Vmt.Name;

        public Task<IService> GetServiceAsync(Guid id)
        {
            EnsureConnected();
            return Task.FromResult<IService>(Adapter.Vmt.HasService(id) ? new SimulatedService(this, id) : null);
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
            var access = _device.Adapter.Vmt.AccessOf(_id, id);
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
            return CanRead ? Task.FromResult(_device.Adapter.Vmt.ReadValue(Uuid)) : throw new InvalidOperationException($"Characteristic {Uuid} cannot be read");
        }

        public Task<bool> WriteAsync(byte[] data)
        {
            _device.EnsureConnected();
            return Task.FromResult((_access & SimulatedVmt.Write) != 0 && _device.Adapter.Vmt.WriteValue(Uuid, data));
        }
    }
}
