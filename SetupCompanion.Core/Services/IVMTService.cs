/*
 * A contract for the Bluetooth device service: scanning by serial, connection and I/O state flags,
 * an error text, writing the device, and toggling features. It raises change notifications so the
 * flags can be bound, and the toggle setters of ConnectedDevice call back into the Set methods.
 */
using System.ComponentModel;
using Plugin.BLE.Abstractions.Contracts;
using SetupCompanion.Core.Models;

namespace SetupCompanion.Core.Services
{
    public interface IVMTService : INotifyPropertyChanged
    {
        bool IsConnected { get; }
        bool IsConnecting { get; }
        bool IsScanning { get; }
        bool IsReading { get; }
        bool IsPolling { get; }
        bool IsWriting { get; }
        string Error { get; }
        VMTDeviceViewModel ConnectedDevice { get; }

        void StartScanning(string serial);
        void StopScanning();
        void Disconnect();
        void WriteDevice();
        void SetWifiEnabled(bool enabled);
        void SetCellularEnabled(bool enabled);
        void SetLedEnabled(bool enabled);
        void SetPowerButtonEnabled(bool enabled);
        void BlinkLeds();

        IAdapter Adapter { get;  }
    }
}
