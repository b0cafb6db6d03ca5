/*
 * Finds one Bluetooth LE device by advertised name and serial, connects to it, reads its device,
 * control, Wi-Fi, battery and cellular characteristics into a VMTDeviceViewModel, and writes
 * settings back. StartScanning starts the adapter scan and a background task that drains
 * discovered devices, connecting to each until one's serial matches. That same task then becomes
 * the polling loop, which runs at most one queued write per second and rereads the polled
 * characteristics every ten seconds. WriteDevice and the Set methods only queue their work, so
 * writes run on the polling loop and never overlap the loop's own polled reads. Adapter events for
 * discovery, scan timeout, lost connection and disconnection drive the queue, rescans,
 * reconnection and teardown.
 */
using SetupCompanion.Core.Helpers;
using Cheesebaron.MvxPlugins.Settings;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using SetupCompanion.Core.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace SetupCompanion.Core.Services
{
    /// <summary>
    /// Asks the Xamarin linker to keep all members of this class, even those no code references
    /// directly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class VMTService : MvxNotifyPropertyChanged, IVMTService
    {
        /// <summary>
        /// Log tag for the traces, warnings and errors from this class; ReadCharacteristic appends
        /// a suffix to it for its per-read traces.
        /// </summary>
        private const string TAG = "VMTService";

        /// <summary>
        /// Service and characteristic UUIDs of the device; the code reads each characteristic
        /// through the service constant listed above it in this block.
        /// </summary>
        private static readonly Guid DeviceInfoService = Guid.Parse("0000180a-0000-1000-8000-00805f9b34fb");
        private static readonly Guid DeviceSerialCharacteristic = Guid.Parse("00002a25-0000-1000-8000-00805f9b34fb");
        private static readonly Guid SoftwareVersionCharacteristic = Guid.Parse("00002a28-0000-1000-8000-00805f9b34fb");
        private static readonly Guid WifiService = Guid.Parse("e12e862a-e86f-4db8-8940-7d5c602267e4");
        private static readonly Guid WifiEnableCharacteristic = Guid.Parse("df1b28ab-d150-4033-9be1-91cade13c271");
        private static readonly Guid WifiReloadCharacteristic = Guid.Parse("8c3363e7-1c87-4535-8442-caff3a553fb2");
        private static readonly Guid WifiMacAddressCharacteristic = Guid.Parse("efbd8f5f-5305-4fce-bdec-b837e9180258");
        private static readonly Guid WifiModeCharacteristic = Guid.Parse("0782d6cc-ecb0-4765-a6e9-14ac206e6c50");
        private static readonly Guid WifiSsidCharacteristic = Guid.Parse("1dbaf3ee-1e1d-484f-a5b1-58e635f6374d");
        private static readonly Guid WifiPasswordCharacteristic = Guid.Parse("5ed8466c-e8d7-422b-90c9-b99bcd6e2600");
        private static readonly Guid WifiStaticIpCharacteristic = Guid.Parse("16887d63-61ad-47a6-8869-bcb3b082f4a2");
        private static readonly Guid WifiStaticNetmaskCharacteristic = Guid.Parse("be20bc19-2179-418d-b1e9-465a9c9b39b0");
        private static readonly Guid WifiStaticGatewayCharacteristic = Guid.Parse("f6b30eaf-1353-43a0-a7f5-f79bac77fbc7");
        private static readonly Guid WifiStaticNameserversCharacteristic = Guid.Parse("5e6e73f5-2512-48ac-9b6d-7f0266b350de");
        private static readonly Guid WifiConnectionStatusCharacteristic = Guid.Parse("b7270038-3b84-46eb-87bf-f6f181bf71e8");
        private static readonly Guid WifiSignalStrengthCharacteristic = Guid.Parse("01597702-559d-40ff-90f4-32479943164c");
        private static readonly Guid BatteryService = Guid.Parse("0000180f-0000-1000-8000-00805f9b34fb");
        private static readonly Guid BatteryPercentageCharacteristic = Guid.Parse("00002a19-0000-1000-8000-00805f9b34fb");
        private static readonly Guid ControlService = Guid.Parse("cc1e9c6c-d0c0-43e3-84e8-27ed2545db1e");
        private static readonly Guid LedEnableCharacteristic = Guid.Parse("1ed6ef1d-1f38-46b7-af93-ae6596f0f8f8");
        private static readonly Guid PowerButtonEnableCharacteristic = Guid.Parse("bb370e3b-af84-42f1-a86c-b0ec434900e2");
        private static readonly Guid BlinkFrontPanelCharacteristic = Guid.Parse("71e410f1-0cc3-4e38-a5b8-cf709ad0f822");

        /// <summary>
        /// CellularApnCharacteristic and CellularPingCharacteristic differ only in their last hex
        /// digit, so edits here must keep them distinct.
        /// </summary>
        private static readonly Guid CellularService = Guid.Parse("ce1cc799-7768-7473-7172-545ccd2a9408");
        private static readonly Guid CellularEnableCharacteristic = Guid.Parse("eedcc799-7768-7473-7172-545ccd2ad1de");
        private static readonly Guid CellularReloadCharacteristic = Guid.Parse("14e16bf2-38b2-461b-9513-80e8541a1a6a");
        private static readonly Guid CellularSignalStrengthCharacteristic = Guid.Parse("ad091e7b-f57b-4c85-83dd-b98dabe1046a");
        private static readonly Guid CellularReadyCharacteristic = Guid.Parse("aa37c141-aebf-441b-b1ab-1ac75af55613");
        private static readonly Guid CellularPinRequiredCharacteristic = Guid.Parse("11686d09-7977-4111-b049-27318cf45578");
        private static readonly Guid CellularOperatorCharacteristic = Guid.Parse("003ab329-b3d9-40b8-a171-d5042c5f23fb");
        private static readonly Guid CellularApnCharacteristic = Guid.Parse("aa727dfb-fa3e-4ab0-a256-20883c908c70");
        private static readonly Guid CellularCurrentApnCharacteristic = Guid.Parse("ba9e682d-ad89-4dc9-a4e9-e25d971f4f20");
        private static readonly Guid CellularPingCharacteristic = Guid.Parse("aa727dfb-fa3e-4ab0-a256-20883c908c71");

        /// <summary>
        /// Backing fields for the bindable flags; each is changed only through its property, so
        /// SetProperty can raise the change notice.
        /// </summary>
        private bool _isConnected;
        private bool _isScanning;
        private bool _isConnecting;
        private bool _isReading;
        private bool _isPolling;
        private bool _isWriting;
        private string _error;
        /// <summary>
        /// Set in DeviceConnected once a device's serial matches, and cleared in
        /// OnDeviceDisconnected.
        /// </summary>
        private VMTDeviceViewModel _connectedDevice;
        /// <summary>
        /// Serial passed to StartScanning; DeviceConnected rejects any device whose serial
        /// characteristic reads differently, using exact, case-sensitive string equality.
        /// </summary>
        private string _serial;
        /// <summary>
        /// Non-null while a scan session runs. StartScanning refuses to start while it is set, and
        /// StopScanning cancels and clears it.
        /// </summary>
        private CancellationTokenSource _scanningSource;
        /// <summary>
        /// Stops the polling loop. A new one is made on each StartScanning; it is cancelled only in
        /// OnDeviceDisconnected.
        /// </summary>
        private CancellationTokenSource _pollingSource;
        /// <summary>
        /// Filled by OnDeviceDiscovered on the adapter's event thread and drained by ProcessQueue
        /// on a worker task, hence a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<IDevice> _deviceQueue = new ConcurrentQueue<IDevice>();
        /// <summary>
        /// Pending write operations. They run one per iteration of the polling loop, so they are
        /// serialised with the polled reads and with each other.
        /// </summary>
        private readonly ConcurrentQueue<Func<Task>> _taskQueue = new ConcurrentQueue<Func<Task>>();
        /// <summary>
        /// Counts one-second iterations of the polling loop. It is never reset between sessions, so
        /// the first poll after a reconnect can come before ten seconds.
        /// </summary>
        private int _secondsSinceLastPoll;

        /// <summary>
        /// Every scan, connect and disconnect goes through this adapter, and the constructor
        /// subscribes to its events.
        /// </summary>
        public IAdapter Adapter { get; }

        /// <summary>
        /// Outcome of one characteristic read. When Ok is false, Value is the type's default, and
        /// callers keep their previous property value.
        /// </summary>
        private class CharacteristicResult<T>
        {
            public T Value { get; set; }
            public bool Ok { get; set; }
        }

        /// <summary>
        /// Hooks the adapter events before any scan starts, so the first discovery already feeds
        /// the device queue. ScanTimeout is in milliseconds: 45000 gives 45 seconds, after which
        /// OnScanTimeoutElapsed restarts the scan.
        /// </summary>
        public VMTService(IAdapter adapter)
        {
            Adapter = adapter;

            Adapter.ScanTimeout = 45000;
            Adapter.DeviceConnectionLost += OnDeviceConnectionLost;
            Adapter.DeviceDisconnected += OnDeviceDisconnected;
            Adapter.DeviceDiscovered += OnDeviceDiscovered;
            Adapter.ScanTimeoutElapsed += OnScanTimeoutElapsed;
        }

        /// <summary>
        /// Set true at the end of a successful DeviceConnected or after a reconnect in
        /// OnDeviceConnectionLost. It is cleared on a failed connect, a lost connection, Disconnect
        /// or a disconnection of the current device.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            private set => SetProperty(ref _isConnected, value);
        }

        public bool IsConnecting
        {
            get => _isConnecting;
            private set => SetProperty(ref _isConnecting, value);
        }

        public bool IsScanning
        {
            get => _isScanning;
            private set => SetProperty(ref _isScanning, value);
        }

        public bool IsReading
        {
            get => _isReading;
            private set => SetProperty(ref _isReading, value);
        }

        public bool IsPolling
        {
            get => _isPolling;
            private set => SetProperty(ref _isPolling, value);
        }

        public bool IsWriting
        {
            get => _isWriting;
            private set => SetProperty(ref _isWriting, value);
        }

        public VMTDeviceViewModel ConnectedDevice
        {
            get => _connectedDevice;
            private set => SetProperty(ref _connectedDevice, value);
        }

        public string Error
        {
            get => _error;
            private set => SetProperty(ref _error, value);
        }

        /// <summary>
        /// Starts a scan session for the given serial. All work runs on background tasks, and every
        /// failure is logged, never thrown to the caller.
        /// </summary>
        public void StartScanning(string serial)
        {
            try
            {
                _serial = serial;

                // This exception is caught by the method's own catch below, so a second call
                // without StopScanning only logs a warning.
                if (_scanningSource != null)
                {
                    throw new InvalidOperationException("Service is already started, please call Stop() first");
                }

                // Both sources are made fresh per session. The scan and ProcessQueue share the
                // scanning token, while polling gets its own token so it can outlive the scan.
                _scanningSource = new CancellationTokenSource();
                _pollingSource = new CancellationTokenSource();
                var scanningToken = _scanningSource.Token;

                IsScanning = true;
                // Fire-and-forget: a scan failure only clears IsScanning and does not stop the
                // queue loop below.
                Task.Run(async () =>
                {
                    try
                    {
                        await Adapter.StartScanningForDevicesAsync(cancellationToken: scanningToken).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Mvx.TaggedWarning(TAG, $"StartScanning threw an exception: {e}");
                        IsScanning = false;
                    }
                });

                var pollingToken = _pollingSource.Token;
                // ProcessQueue returns either when a device matches (it calls StopScanning itself)
                // or when the scanning token is cancelled. Only then does polling start, and
                // StartPolling exits at once if no device is connected.
                Task.Run(async () =>
                {
                    try
                    {
                        await ProcessQueue(scanningToken).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Mvx.TaggedWarning(TAG, $"Stopped process queue, with Exception {e}");
                    }

                    try
                    {
                        await StartPolling(pollingToken).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Mvx.TaggedWarning(TAG, $"Stopped POLLING queue, with Exception {e}");
                    }
                });
            }
            catch (Exception e)
            {
                Mvx.TaggedWarning(TAG, $"Stopped scanning, with Exception {e}");
            }
        }

        /// <summary>
        /// Cancels the scanning token, which ends the adapter scan and the ProcessQueue loop; the
        /// polling loop keeps running on its own token. With no session active, the
        /// null-conditional calls make this do nothing.
        /// </summary>
        public void StopScanning()
        {
            try
            {
                _scanningSource?.Cancel(true);
                _scanningSource?.Dispose();
                _scanningSource = null;
            }
            catch (Exception ex)
            {
                Mvx.TaggedWarning(TAG, $"Stop() threw an exception {ex}");
            }
        }

        /// <summary>
        /// Stops scanning and then disconnects in the background. Disposing the device, clearing
        /// the task queue and cancelling polling all happen later, in OnDeviceDisconnected, when
        /// the adapter reports the disconnection.
        /// </summary>
        public void Disconnect()
        {
            StopScanning();
            if(ConnectedDevice?.BleDevice == null)
            {
                return;
            }

            Task.Run(async () =>
            {
                await Adapter.DisconnectDeviceAsync(ConnectedDevice.BleDevice);
                IsConnected = false;
            });
        }

        /// <summary>
        /// Worker loop that tries queued devices one at a time, so only one connection attempt is
        /// in flight at once.
        /// </summary>
        private async Task ProcessQueue(CancellationToken token = default)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (_deviceQueue.TryDequeue(out var device))
                    {
                        // A connect failure throws to the catch below. The device is then dropped
                        // from the queue and the loop goes on with the next one.
                        await Adapter.ConnectToDeviceAsync(device).ConfigureAwait(false);
                        // On a match, scanning stops and the method returns, which hands the task
                        // over to StartPolling in StartScanning.
                        if (await DeviceConnected(device).ConfigureAwait(false))
                        {
                            StopScanning();
                            return;
                        }

                        // A device that connected but failed the checks is disconnected here too,
                        // after DeviceConnected's own disconnect attempt, so the next queued
                        // device can be tried.
                        await Adapter.DisconnectDeviceAsync(device).ConfigureAwait(false);
                    }

                    // Checks the queue every 100 ms. On cancellation this delay throws, the catch
                    // logs it, and the loop condition then ends the loop.
                    await Task.Delay(100, token);
                }
                catch (Exception e)
                {
                    Mvx.TaggedWarning(TAG, $"ProcessQueue threw an exception: {e}");
                }
            }
        }

        /// <summary>
        /// Refreshes every read value of the connected device on a background task. Only the
        /// connection check throws to the caller; read failures are logged.
        /// </summary>
        public void ReadDevice()
        {
            if (!IsConnected || ConnectedDevice?.BleDevice == null)
            {
                throw new InvalidOperationException("Device not connected");
            }

            Task.Run(async () =>
            {
                try
                {
                    // Ticks are 100 ns units, so a read taking 2.5 s reports TicksElapsed as
                    // 25,000,000.
                    var startTicks = DateTime.UtcNow.Ticks;
                    // ReadDeviceInfo has no catch of its own. A failed service lookup there skips
                    // all later reads and the metric and lands in the catch below.
                    await ReadDeviceInfo(ConnectedDevice).ConfigureAwait(false);
                    await ReadControlInfo(ConnectedDevice).ConfigureAwait(false);
                    await ReadWifiInfo(ConnectedDevice).ConfigureAwait(false);
                    await ReadPolledCharacteristics(ConnectedDevice).ConfigureAwait(false);
                    var endTicks = DateTime.UtcNow.Ticks;

                    // The metric values are taken from ConnectedDevice after the reads, so a
                    // failed read reports the value held before.
                    HockeyApp.MetricsManager.TrackEvent("VMTRead", new Dictionary<string, string>
                    {
                        ["SoftwareVersion"] = ConnectedDevice.SoftwareVersion,
                        ["Serial"] = ConnectedDevice.Serial,
                        ["MAC"] = ConnectedDevice.MacAddress,
                        ["Enabled"] = ConnectedDevice.WifiEnabled.ToString(),
                        ["Mode"] = ConnectedDevice.Mode
                    }, new Dictionary<string, double>
                    {
                        ["TicksElapsed"] = endTicks - startTicks
                    });
                }
                catch (Exception e)
                {
                    Mvx.TaggedError(TAG, $"Failed reading device {e}");
                }
            });
        }
        
        /// <summary>
        /// Takes an already-fetched service so DeviceConnected can reuse the one it used for the
        /// serial; with null, it looks the service up. Lookup failures propagate, while a failed
        /// read just leaves SoftwareVersion unchanged.
        /// </summary>
        private async Task ReadDeviceInfo(VMTDeviceViewModel device, IService deviceInfoService = null)
        {
            try
            {
                IsReading = true;

                var bleDevice = device.BleDevice;

                if (deviceInfoService == null)
                {
                    deviceInfoService = await bleDevice.GetServiceAsync(DeviceInfoService).ConfigureAwait(false);
                }

                // Software version
                var swResult = await ReadCharacteristic<string>(deviceInfoService, SoftwareVersionCharacteristic).ConfigureAwait(false);
                if (swResult.Ok)
                {
                    device.SoftwareVersion = swResult.Value;
                }
            }
            finally
            {
                IsReading = false;
            }
        }

        /// <summary>
        /// Both control reads finish before either value is stored. Each value is only stored if
        /// its own read succeeded, and lookup errors propagate to the caller.
        /// </summary>
        private async Task ReadControlInfo(VMTDeviceViewModel device, IService controlService = null)
        {
            try
            {
                IsReading = true;

                var bleDevice = device.BleDevice;

                if (controlService == null)
                {
                    controlService = await bleDevice.GetServiceAsync(ControlService).ConfigureAwait(false);
                }

                // Power button enable
                var pbResult = await ReadCharacteristic<bool>(controlService, PowerButtonEnableCharacteristic).ConfigureAwait(false);
                var ledResult = await ReadCharacteristic<bool>(controlService, LedEnableCharacteristic).ConfigureAwait(false);

                if (pbResult.Ok)
                {
                    device.PowerButtonEnable = pbResult.Value;
                }

                if (ledResult.Ok)
                {
                    device.LedEnable = ledResult.Value;
                }
            }
            finally
            {
                IsReading = false;
            }
        }

        /// <summary>
        /// Static and flag-free: callers set IsReading or IsPolling around it. All reads happen
        /// first and are then applied, and a failed read leaves that property's previous value.
        /// Service lookups are not caught here, so a lookup error aborts the whole pass.
        /// </summary>
        private static async Task ReadPolledCharacteristics(VMTDeviceViewModel device)
        {
            Mvx.TaggedTrace(TAG, "Polling...");

            var bleDevice = device.BleDevice;

            // Battery Percentage
            var batteryService = await bleDevice.GetServiceAsync(BatteryService).ConfigureAwait(false);
            var batteryPercentage =
                await ReadCharacteristic<int>(batteryService, BatteryPercentageCharacteristic).ConfigureAwait(false);

            var wifiService = await bleDevice.GetServiceAsync(WifiService).ConfigureAwait(false);

            // Wifi Enabled
            var wifiEnabled = await ReadCharacteristic<bool>(wifiService, WifiEnableCharacteristic).ConfigureAwait(false);

            // Connection status
            var connectionStatus = await ReadCharacteristic<string>(wifiService, WifiConnectionStatusCharacteristic)
                .ConfigureAwait(false);

            // Signal Strength
            var wifiSignalStrength = await ReadCharacteristic<int>(wifiService, WifiSignalStrengthCharacteristic).ConfigureAwait(false);

            var cellularService = await bleDevice.GetServiceAsync(CellularService).ConfigureAwait(false);

            // Cellular Enabled
            var cellularEnable =
                await ReadCharacteristic<bool>(cellularService, CellularEnableCharacteristic).ConfigureAwait(false);

            // Cellular Signal Strength
            var cellularSignalStrength =
                await ReadCharacteristic<int>(cellularService, CellularSignalStrengthCharacteristic).ConfigureAwait(false);

            var cellularReady =
                await ReadCharacteristic<bool>(cellularService, CellularReadyCharacteristic).ConfigureAwait(false);

            var cellularPinRequired =
                await ReadCharacteristic<bool>(cellularService, CellularPinRequiredCharacteristic).ConfigureAwait(false);

            var cellularOperator =
                await ReadCharacteristic<string>(cellularService, CellularOperatorCharacteristic).ConfigureAwait(false);

            var cellularCurrentApn =
                await ReadCharacteristic<string>(cellularService, CellularCurrentApnCharacteristic).ConfigureAwait(false);

            var cellularPing =
                await ReadCharacteristic<int>(cellularService, CellularPingCharacteristic).ConfigureAwait(false);

            if (batteryPercentage.Ok)
            {
                device.BatteryPercentage = batteryPercentage.Value;
            }

            if (wifiEnabled.Ok)
            {
                device.WifiEnabled = wifiEnabled.Value;
            }

            if (connectionStatus.Ok)
            {
                device.ConnectionStatus = connectionStatus.Value;
            }

            if (wifiSignalStrength.Ok)
            {
                device.WifiSignalStrength = wifiSignalStrength.Value;
            }

            if (cellularEnable.Ok)
            {
                device.CellularEnable = cellularEnable.Value;
            }

            if (cellularSignalStrength.Ok)
            {
                device.CellularSignalStrength = cellularSignalStrength.Value;
            }

            if (cellularReady.Ok)
            {
                device.CellularReady = cellularReady.Value;
            }

            if (cellularPinRequired.Ok)
            {
                device.CellularPinRequired = cellularPinRequired.Value;
            }

            if (cellularOperator.Ok)
            {
                device.CellularOperator = cellularOperator.Value;
            }

            if (cellularCurrentApn.Ok)
            {
                device.CellularCurrentApn = cellularCurrentApn.Value;
            }

            if (cellularPing.Ok)
            {
                device.CellularPing = cellularPing.Value;
            }
        }

        /// <summary>
        /// Reads the Wi-Fi settings, forces the device's mode to DHCP, and stores the values read
        /// successfully. Unlike the other read helpers, it catches and logs its own errors.
        /// </summary>
        private async Task ReadWifiInfo(VMTDeviceViewModel device, IService wifiService = null)
        {
            try
            {
                IsReading = true;
                var bleDevice = device.BleDevice;

                if (wifiService == null)
                {
                    wifiService = await bleDevice.GetServiceAsync(WifiService).ConfigureAwait(false);
                }
                
                // Connection status
                var status = await ReadCharacteristic<string>(wifiService, WifiConnectionStatusCharacteristic)
                    .ConfigureAwait(false);

                // Wifi Enabled
                var wifiEnabled = await ReadCharacteristic<bool>(wifiService, WifiEnableCharacteristic).ConfigureAwait(false);

                // MAC Address
                var macAddress = await ReadCharacteristic<string>(wifiService, WifiMacAddressCharacteristic).ConfigureAwait(false);

                // Mode
                var mode = await ReadCharacteristic<string>(wifiService, WifiModeCharacteristic).ConfigureAwait(false);

                // SSID
                var ssid = await ReadCharacteristic<string>(wifiService, WifiSsidCharacteristic).ConfigureAwait(false);

                // Static IP
                var staticIp = await ReadCharacteristic<string>(wifiService, WifiStaticIpCharacteristic).ConfigureAwait(false);

                // Static Gateway
                var staticGateway = await ReadCharacteristic<string>(wifiService, WifiStaticGatewayCharacteristic).ConfigureAwait(false);
                
                // Static Netmask
                var staticNetmask = await ReadCharacteristic<string>(wifiService, WifiStaticNetmaskCharacteristic).ConfigureAwait(false);

                // Static Nameserver
                var staticNameservers = await ReadCharacteristic<string>(wifiService, WifiStaticNameserversCharacteristic).ConfigureAwait(false);

                //Mode should always be DHCP, if not write DHCP
                if (mode.Value != "dhcp")
                {
                    // When the mode read failed, Value is null, which also differs from the
                    // string, so the write is attempted in that case too. Its result is not
                    // checked.
                    await WriteCharacteristic("dhcp", wifiService, WifiModeCharacteristic).ConfigureAwait(false);
                }
                
                //Set Connection Status
                if (status.Ok)
                {
                    device.ConnectionStatus = status.Value;
                }

                //Set Wifi Enabled If OK
                if (wifiEnabled.Ok)
                {
                    device.WifiEnabled = wifiEnabled.Value;
                }

                //Mac Address
                if (macAddress.Ok)
                {
                    device.MacAddress = macAddress.Value;
                }

                //Set DHCP once the mode was read
                if (mode.Ok)
                {
                    // Stores the enforced string rather than the value read, so Mode shows DHCP
                    // whenever the mode read itself succeeded, even if the device held another
                    // mode.
                    device.Mode = "dhcp";
                }
    
                //SET SSId
                if (ssid.Ok)
                {
                    device.Ssid = ssid.Value;
                }

                if (staticIp.Ok)
                {
                    device.StaticIp = staticIp.Value;
                }

                if (staticGateway.Ok)
                {
                    device.StaticGateway = staticGateway.Value;
                }

                if (staticNetmask.Ok)
                {
                    device.StaticNetmask = staticNetmask.Value;
                }

                if (staticNameservers.Ok)
                {
                    device.StaticNameservers = staticNameservers.Value;
                }


            }
            catch (Exception e)
            {
                Mvx.TaggedError(TAG, $"Failed reading characteristic {e}");
            }
            finally
            {
                IsReading = false;
            }
        }

        /// <summary>
        /// Reads one characteristic and converts the bytes to string, bool or int. Any failure,
        /// including a missing characteristic or a short payload, is logged and returned as Ok
        /// false instead of thrown.
        /// </summary>
        private static async Task<CharacteristicResult<T>> ReadCharacteristic<T>(IService service, Guid characteristicId)
        {
            var result = new CharacteristicResult<T>();

            try
            {
                var characteristic = await service.GetCharacteristicAsync(characteristicId);

                // Both the declared properties and the plugin's CanRead must allow reading;
                // otherwise the throw lands in the catch below as Ok false.
                if (!characteristic.Properties.HasFlag(CharacteristicPropertyType.Read) || !characteristic.CanRead)
                {
                    throw new InvalidOperationException("Characteristic does not have READ capability");
                }

                Mvx.TaggedTrace($"{TAG}:ReadCharacteristic", $"Reading {characteristic.Uuid}");

                var desiredType = typeof(T);
                var returnValue = default(T);
                var data = await characteristic.ReadAsync().ConfigureAwait(false);

                // A null payload counts as a failure, unlike an empty one, which reaches the
                // conversions below.
                if (data == null)
                {
                    Mvx.TaggedWarning(TAG, "Characteristic returned NULL data");
                    result.Ok = false;
                    return result;
                }

                if (desiredType == typeof(string))
                {
                    // Decodes the whole payload as UTF-8; any trailing zero bytes the device sends
                    // stay in the string.
                    returnValue = (T)(object)Encoding.UTF8.GetString(data, 0, data.Length);
                }
                else if (desiredType == typeof(bool))
                {
                    // Only a first byte of exactly 1 is true: 0x01 gives true, while 0x02 or 0xFF
                    // gives false. An empty payload throws here and yields Ok false.
                    returnValue = (T) (object) (data[0] == 1);
                }
                else if (desiredType == typeof(int))
                {
                    // Pad the array out to the next 4-byte boundary to make sure we're properly aligned.
                    if (data.Length < 4)
                    {
                        // Short payloads are zero-extended on the right. For example, the single
                        // byte 0x57 becomes 57 00 00 00, which BitConverter reads as 87 on a
                        // little-endian platform.
                        var paddedData = new byte[4];
                        data.CopyTo(paddedData, 0);
                        data = paddedData;
                    }
                    // Payloads longer than four bytes use only their first four.
                    returnValue = (T) (object)BitConverter.ToInt32(data, 0);
                }

                Mvx.TaggedTrace($"{TAG}:ReadCharacteristic", $"Read: {returnValue}");

                // Any other T skips the conversions and returns default(T) with Ok true.
                result.Value = returnValue;
                result.Ok = true;
            }
            catch (Exception)
            {
                Mvx.TaggedError(TAG, "Failed to read Characteristic");
                result.Ok = false;
            }

            return result;
        }

        /// <summary>
        /// Unlike the Set methods, this throws when not connected. The write itself is queued and
        /// runs later on the polling loop.
        /// </summary>
        public void WriteDevice()
        {
            if (!IsConnected || ConnectedDevice?.BleDevice == null)
            {
                throw new InvalidOperationException("Device not connected");
            }

            // The lambda reads ConnectedDevice when the polling loop runs it, not when it is
            // queued.
            _taskQueue.Enqueue(() => WriteDeviceInfo(ConnectedDevice));
        }

        /// <summary>
        /// Writes each pair's bool to its characteristic within one service, in the dictionary's
        /// enumeration order, and then logs a metric named from the prefix plus name. Write results
        /// are ignored, but a service lookup failure propagates to the polling loop's catch.
        /// </summary>
        private async Task EnableCharacteristics(Guid serviceId, Dictionary<Guid, bool> keyValues, string name)
        {
            try
            {
                IsWriting = true;

                var startTicks = DateTime.UtcNow.Ticks;

                var service = await ConnectedDevice.BleDevice.GetServiceAsync(serviceId);

                // The metric's Enabled value is the first pair's value. An empty dictionary gives
                // a default pair, so it would be false.
                var enabled = keyValues.FirstOrDefault().Value;
                foreach (var kv in keyValues)
                {
                    await WriteCharacteristic(kv.Value, service, kv.Key).ConfigureAwait(false);
                }
                
                var endTicks = DateTime.UtcNow.Ticks;

                HockeyApp.MetricsManager.TrackEvent("VMT" + name, new Dictionary<string, string>
                {
                    ["Serial"] = ConnectedDevice.Serial,
                    ["MAC"] = ConnectedDevice.MacAddress,
                    ["Enabled"] = enabled.ToString(),
                }, new Dictionary<string, double>
                {
                    ["TicksElapsed"] = endTicks - startTicks
                });
            }
            finally
            {
                IsWriting = false;
            }
        }

        /// <summary>
        /// Queues two writes on the Wi-Fi service: the enable flag, then true to the reload
        /// characteristic.
        /// </summary>
        public void SetWifiEnabled(bool enabled)
        {
            EnqueueTask(WifiService, new Dictionary<Guid, bool>
            {
                { WifiEnableCharacteristic, enabled},
                { WifiReloadCharacteristic, true },
            }, "SaveWiFiEnabled");
        }

        /// <summary>
        /// Same pattern as SetWifiEnabled, but on the cellular service with its own enable and
        /// reload characteristics.
        /// </summary>
        public void SetCellularEnabled(bool enabled)
        {
            EnqueueTask(CellularService, new Dictionary<Guid, bool>
            {
                { CellularEnableCharacteristic, enabled},
                { CellularReloadCharacteristic, true }
            }, "SaveCellularEnabled");
        }

        /// <summary>
        /// A single write with no reload characteristic involved; SetLedEnabled below works the
        /// same way.
        /// </summary>
        public void SetPowerButtonEnabled(bool enabled)
        {
            EnqueueTask(ControlService, new Dictionary<Guid, bool> { { PowerButtonEnableCharacteristic, enabled } }, "SavePowerButtonEnabled");
        }

        public void SetLedEnabled(bool enabled)
        {
            EnqueueTask(ControlService, new Dictionary<Guid, bool> { { LedEnableCharacteristic, enabled } }, "SaveLedEnabled");
        }

        /// <summary>
        /// Writes true to the blink characteristic. Calling it again queues another identical
        /// write.
        /// </summary>
        public void BlinkLeds()
        {
            EnqueueTask(ControlService, new Dictionary<Guid, bool> { { BlinkFrontPanelCharacteristic, true } }, "BlinkLeds");
        }

        /// <summary>
        /// When not connected, the request is dropped without any error, unlike WriteDevice, which
        /// throws.
        /// </summary>
        private void EnqueueTask(Guid serviceId, Dictionary<Guid, bool> keyValues, string name)
        {
            if (!IsConnected || ConnectedDevice?.BleDevice == null)
            {
                return;
            }

            _taskQueue.Enqueue(() => EnableCharacteristics(serviceId, keyValues, name));
        }

        /// <summary>
        /// Pushes the view model's Wi-Fi and cellular settings to the device and logs a save
        /// metric. The write results are not checked, and a service lookup failure propagates to
        /// the polling loop's catch.
        /// </summary>
        private async Task WriteDeviceInfo(VMTDeviceViewModel device)
        {
            try
            {
                IsWriting = true;

                var startTicks = DateTime.UtcNow.Ticks;

                var bleDevice = device.BleDevice;
                // Wi-Fi writes go in a fixed order: mode DHCP, SSID, the optional password, the
                // enable flag, and the reload flag last.
                var wifiService = await bleDevice.GetServiceAsync(WifiService).ConfigureAwait(false);

                // Mode
                await WriteCharacteristic("dhcp", wifiService, WifiModeCharacteristic).ConfigureAwait(false); 

                // Ssid
                await WriteCharacteristic(device.Ssid, wifiService, WifiSsidCharacteristic).ConfigureAwait(false);

                //Password
                if (!string.IsNullOrEmpty(device.Password))
                {
                    // No password write is sent when the field is null or empty.
                    await WriteCharacteristic(device.Password, wifiService, WifiPasswordCharacteristic).ConfigureAwait(false);
                }

                // wifi Enable
                await WriteCharacteristic(device.WifiEnabled, wifiService, WifiEnableCharacteristic).ConfigureAwait(false);

                // Wifi Reload
                await WriteCharacteristic(true, wifiService, WifiReloadCharacteristic).ConfigureAwait(false);

                // The cellular writes follow the same pattern: the optional APN, the enable flag,
                // then the reload flag last.
                var cellularService = await bleDevice.GetServiceAsync(CellularService).ConfigureAwait(false);

                if (!string.IsNullOrEmpty(device.CellularApn))
                {
                    await WriteCharacteristic(device.CellularApn, cellularService, CellularApnCharacteristic).ConfigureAwait(false);
                }

                // Cellular Enable
                await WriteCharacteristic(device.CellularEnable, cellularService, CellularEnableCharacteristic).ConfigureAwait(false);

                // Cellular reload
                await WriteCharacteristic(true, cellularService, CellularReloadCharacteristic).ConfigureAwait(false);

                var endTicks = DateTime.UtcNow.Ticks;

                // The metric reads ConnectedDevice at this point, not the device argument.
                // CelluarEnabled is the key name as written.
                HockeyApp.MetricsManager.TrackEvent("VMTSave", new Dictionary<string, string>
                {
                    ["Serial"] = ConnectedDevice.Serial,
                    ["MAC"] = ConnectedDevice.MacAddress,
                    ["WiFiEnabled"] = ConnectedDevice.WifiEnabled.ToString(),
                    ["CelluarEnabled"] = ConnectedDevice.CellularEnable.ToString(),
                    ["WiFiMode"] = ConnectedDevice.Mode,
                    ["LedEnabled"] = ConnectedDevice.LedEnable.ToString(),
                    ["PowerButtonEnabled"] = ConnectedDevice.PowerButtonEnable.ToString()
                }, new Dictionary<string, double>
                {
                    ["TicksElapsed"] = endTicks - startTicks
                });
            }
            finally
            {
                IsWriting = false;
            }
        }

        /// <summary>
        /// Looks up the characteristic and delegates to the overload below. The lookup sits outside
        /// that overload's try, so its exceptions propagate to the caller.
        /// </summary>
        private static async Task<bool> WriteCharacteristic<T>(T writeData, IService service, Guid characteristicId)
        {
            var characteristic = await service.GetCharacteristicAsync(characteristicId).ConfigureAwait(false);
            return await WriteCharacteristic(writeData, characteristic).ConfigureAwait(false);
        }

        /// <summary>
        /// Encodes the value by its static type T and writes it. It returns false for an
        /// unsupported type or any exception; the callers in this class ignore the result.
        /// </summary>
        private static async Task<bool> WriteCharacteristic<T>(T writeData, ICharacteristic characteristic)
        {
            try
            {
                var desiredType = typeof(T);
                byte[] data = null;

                if (desiredType == typeof(string))
                {
                    // The string is sent as UTF-8 bytes with no terminator or length prefix.
                    data = Encoding.UTF8.GetBytes(writeData.ToString());
                }
                else if (desiredType == typeof(bool))
                {
                    var value = Convert.ToBoolean(writeData);
                    // Booleans go out as a single byte, 1 or 0, matching ReadCharacteristic's
                    // check for 1.
                    data = new[] { (byte)(value ? 1 : 0) };
                }
                else if (desiredType == typeof(int))
                {
                    // Four bytes in platform order. For example, 300 is sent as 2C 01 00 00 on a
                    // little-endian platform.
                    data = BitConverter.GetBytes(Convert.ToInt32(writeData));
                }

                // An unsupported T writes nothing.
                if (data == null)
                {
                    return false;
                }

                await characteristic.WriteAsync(data).ConfigureAwait(false);
            }
            catch (Exception)
            {
               return false;
            }

            return true;
        }

        // scanner //
        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // Discoveries are ignored once connected. Nameless devices are skipped.
            if (IsConnected)
            {
                return;
            }

            var name = e.Device.Name;

            if (name == null)
            {
                return;
            }

            Mvx.TaggedTrace(TAG, $"Discovered device: {name}");

            // Only names containing this fixed substring are queued. The same device can be queued
            // again if it is reported more than once, and each entry is then tried in turn.
            if (name.Contains("B&K 4450 S/N"))
            {
                Mvx.TaggedTrace(TAG, $"Found VMT: {name}, enqueueing...");
                _deviceQueue.Enqueue(e.Device);
            }
        }

        /// <summary>
        /// Restarts scanning after the adapter's timeout unless a device is connected or
        /// connecting.
        /// </summary>
        private void OnScanTimeoutElapsed(object sender, EventArgs e)
        {
            IsScanning = false;
            
            if (IsConnected || IsConnecting)
            {
                return;
            }

            try
            {
                IsScanning = true;
                // The restart reuses the current scanning token, so a later StopScanning still
                // cancels it. Errors inside this task are not caught by the surrounding try.
                Task.Run(async () =>
                {
                    var scanningToken = _scanningSource.Token;
                    await Adapter.StartScanningForDevicesAsync(cancellationToken: scanningToken).ConfigureAwait(false);
                    HockeyApp.MetricsManager.TrackEvent("VMTScanTimeout");
                });
            }
            catch (Exception)
            {
                IsScanning = false;
            }
        }

        /// <summary>
        /// Checks that a just-connected device has the Wi-Fi and device info services and the
        /// wanted serial, and then loads all its values. It returns false and disconnects on any
        /// failure.
        /// </summary>
        private async Task<bool> DeviceConnected(IDevice device)
        {
            try
            {
                Mvx.TaggedTrace(TAG, $"Connected to device {device.Name}");

                // lets get the wifiService
                var wifiService = await device.GetServiceAsync(WifiService).ConfigureAwait(false);

                // The Wi-Fi service check comes first, so a device without it is rejected before
                // its serial is read.
                if (wifiService == null)
                {
                    throw new InvalidOperationException("Can't work with device with no wifi service");
                }

                // lets get the serialNumber
                var deviceInfoService = await device.GetServiceAsync(DeviceInfoService).ConfigureAwait(false);

                if (deviceInfoService == null)
                {
                    throw new InvalidOperationException("Can't work with device with no device info service");
                }

                var serialCharacteristic =
                    await deviceInfoService.GetCharacteristicAsync(DeviceSerialCharacteristic).ConfigureAwait(false);

                // Only CanRead is checked here, unlike ReadCharacteristic, which also checks the
                // declared properties.
                if (!serialCharacteristic.CanRead)
                {
                    throw new InvalidOperationException("Can't read Serial characteristic");
                }

                var byteArray = await serialCharacteristic.ReadAsync().ConfigureAwait(false);
                var serial = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);

                // Exact string comparison: for example, "123" does not match "123 " or "0123".
                if (serial != _serial)
                {
                    throw new InvalidOperationException("Serial does not match the one we want to connect to");
                }

                // ConnectedDevice is published before the reads, so the reads below fill it in
                // place.
                ConnectedDevice = new VMTDeviceViewModel(this)
                {
                    BleDevice = device,
                    Serial = serial
                };

                // Load all the device info
                await ReadDeviceInfo(ConnectedDevice, deviceInfoService).ConfigureAwait(false);
                // ReadDeviceInfo above received the already-fetched info service; the control and
                // Wi-Fi reads look up their own services.
                await ReadControlInfo(ConnectedDevice).ConfigureAwait(false);
                await ReadWifiInfo(ConnectedDevice).ConfigureAwait(false);

                // Read the characteristics that get polled

                IsReading = true;

                // The helper methods each clear IsReading in their finally, so it is set again
                // here to cover the polled reads and the APN read.
                await ReadPolledCharacteristics(ConnectedDevice).ConfigureAwait(false);

                // cellular APN
                var cellularService = await device.GetServiceAsync(CellularService).ConfigureAwait(false);
                // The APN is read only here, at connect time; ReadDevice and polling never refresh
                // it.
                var apnResult = await ReadCharacteristic<string>(cellularService, CellularApnCharacteristic).ConfigureAwait(false);
                if (apnResult.Ok)
                {
                    ConnectedDevice.CellularApn = apnResult.Value;
                }

                IsReading = false;

                // IsConnected turns true only after every read succeeded. StartPolling relies on
                // this when ProcessQueue returns.
                IsConnected = true;
                IsConnecting = false;
                IsScanning = false;

                return true;
            }
            catch (Exception e)
            {
                Mvx.TaggedError(TAG, $"Failed to read connected device {e}");

                if (device != null)
                {
                    // Disconnect failures here are not caught and would escape to ProcessQueue's
                    // catch.
                    await Adapter.DisconnectDeviceAsync(device);
                }

                IsConnected = false;
                IsReading = false;
                
                return false;
            }
        }

        /// <summary>
        /// Returns at once when nothing is connected. Otherwise, it loops until the polling token
        /// is cancelled, which only OnDeviceDisconnected does.
        /// </summary>
        private async Task StartPolling(CancellationToken token)
        {
            if (!IsConnected || ConnectedDevice?.BleDevice == null)
            {
                return;
            }

            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (_taskQueue.TryDequeue(out var task))
                    {
                        // At most one queued operation runs per iteration, awaited before the
                        // delay, so queued writes never run in parallel with each other or with
                        // the loop's polled reads.
                        await task().ConfigureAwait(false);
                    }

                    // On cancellation this delay throws; the catch logs it, and the loop condition
                    // then ends the loop.
                    await Task.Delay(TimeSpan.FromSeconds(1), token).ConfigureAwait(false);
                    _secondsSinceLastPoll++;

                    // The counter goes from 1 to 9 over about nine seconds, skipping the poll. On
                    // the tenth iteration it is reset to 0 and the polled read runs.
                    if (_secondsSinceLastPoll < 10)
                    {
                        continue;
                    }

                    _secondsSinceLastPoll = 0;

                    // A failed poll lands in the catch, which also clears IsPolling.
                    IsPolling = true;
                    await ReadPolledCharacteristics(ConnectedDevice).ConfigureAwait(false);
                    IsPolling = false;
                }
                catch (Exception e)
                {
                    Mvx.TaggedWarning(TAG, $"Failed polling device {e}");
                    IsPolling = false;
                }
            }
        }

        /// <summary>
        /// An async void event handler, so its own catch is the only thing stopping a reconnect
        /// error from escaping. It tries to reconnect to the same device once.
        /// </summary>
        private async void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            IsConnected = false;

            try
            {
                var bleDevice = ConnectedDevice?.BleDevice;

                if (bleDevice == null)
                {
                    return;
                }

                // Polling and the task queue are left alone during the reconnect. Only IsConnected
                // changes around it.
                await Adapter.ConnectToDeviceAsync(bleDevice).ConfigureAwait(false);
                IsConnected = true;

                // The metric is sent only after a successful reconnect.
                HockeyApp.MetricsManager.TrackEvent("VMTDeviceConnectionLost", new Dictionary<string, string>
                {
                    ["Serial"] = ConnectedDevice?.Serial,
                    ["MAC"] = ConnectedDevice?.MacAddress,
                    ["Enabled"] = ConnectedDevice?.WifiEnabled.ToString(),
                    ["Mode"] = ConnectedDevice?.Mode,
                });
            }
            catch (Exception ex)
            {
                Mvx.TaggedWarning(TAG, $"Reconnecting after the connection was lost failed: {ex}");
            }
        }

        /// <summary>
        /// Tears down the session when the current device disconnects. Disconnects of other
        /// devices, such as rejected candidates from ProcessQueue, are ignored.
        /// </summary>
        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            if (e.Device != ConnectedDevice?.BleDevice)
            {
                return;
            }

            // The device is disposed and dropped here, so ReadDevice, WriteDevice and the Set
            // methods see no connection afterwards.
            ConnectedDevice?.BleDevice?.Dispose();
            ConnectedDevice = null;

            // Pending writes are discarded rather than kept for a later connection.
            while (!_taskQueue.IsEmpty)
            {
                _taskQueue.TryDequeue(out _);
            }

            // Ends the polling loop. A later StartScanning creates a fresh source.
            _pollingSource?.Cancel(true);
            _pollingSource?.Dispose();
            _pollingSource = null;

            IsConnected = false;
        }
    }
}
