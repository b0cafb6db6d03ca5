/* Stand-in for Plugin.BLE's abstractions (not served here): the adapter, device, GATT service and
 * characteristic contracts that the app's VMTService calls. The simulated adapter that implements
 * them is a separate stand-in. */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum ScanMode
    {
        LowLatency
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        event EventHandler<DeviceEventArgs> DeviceDisconnected;

        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        event EventHandler ScanTimeoutElapsed;

        /// <summary>How long a scan runs, in milliseconds, before ScanTimeoutElapsed is raised.</summary>
        int ScanTimeout { get; set; }

        ScanMode ScanMode { get; set; }

        /// <summary>Scans, raising DeviceDiscovered for each device seen, until the timeout or the token ends it.</summary>
        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);

        Task ConnectToDeviceAsync(IDevice device);

        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice : IDisposable
    {
        string Name { get; }

        /// <summary>The device's GATT service with this UUID, or null when it has none.</summary>
        Task<IService> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        /// <summary>The service's characteristic with this UUID, or null when it has none.</summary>
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Guid Uuid { get; }

        CharacteristicPropertyType Properties { get; }

        bool CanRead { get; }

        Task<byte[]> ReadAsync();

        /// <summary>Writes the value; true when the device accepted it.</summary>
        Task<bool> WriteAsync(byte[] data);
    }
}
