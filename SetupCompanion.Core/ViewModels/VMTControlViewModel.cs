/*
 * Drives a device-control screen through IVMTService. Showing subscribes to the service's
 * PropertyChanged events with Rx, re-raises each one on this view model, and starts a scan for the
 * serial stored by Init. Dismissing disconnects and drops that subscription. Save checks the
 * connected device's fields and then asks the service to write them, reporting any failure through
 * ErrorMessage and a tracked metrics event. Init must run before Showing so that the scan receives
 * the serial.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Cheesebaron.MvxPlugins.Settings.Subscriptions;
using HockeyApp;
using MvvmCross.Core.ViewModels;
using SetupCompanion.Core.Models;
using SetupCompanion.Core.Resources;
using SetupCompanion.Core.Services;

namespace SetupCompanion.Core.ViewModels
{
    public class VMTControlViewModel : ViewModelBase
    {
        private string _errorMessage;
        private MvxCommand _saveCommand;
        private IDisposable _propertyChangedSubscription;
        private MvxCommand _startBluetoothCommand;
        private MvxCommand _blinkLedsCommand;

        public IVMTService VMTService { get; }

        public VMTControlViewModel(IVMTService vmtService, IAppVersion appVersion, ISettings settings, INmtSetupClientService apiService) : base(appVersion, settings, apiService)
        {
            VMTService = vmtService;
            // Save is enabled only while connected; its CanExecute is re-queried when the service
            // reports an IsConnected change.
            _saveCommand = new MvxCommand(DoSaveCommand, () => IsConnected);
        }

        private void OnServicePropertyChanged(System.Reactive.EventPattern<PropertyChangedEventArgs> eventPattern)
        {
            var args = eventPattern.EventArgs;
            // Forwards the same property name because IsConnected, IsWriting, IsReading, IsPolling
            // and IsScanning here mirror the service's properties of the same names, so bindings
            // refresh without separate wiring.
            RaisePropertyChanged(args.PropertyName);
            if (args.PropertyName == nameof(IVMTService.IsConnected))
            {
                // ConnectedDevice also comes from the service, so it is re-raised when connection
                // state changes, together with Save's enablement.
                RaisePropertyChanged(() => ConnectedDevice);
                _saveCommand?.RaiseCanExecuteChanged();
                // The event is tracked on every IsConnected change, whether it becomes true or
                // false.
                MetricsManager.TrackEvent("VMTConnected");
            } 
        }

        public VMTDeviceViewModel ConnectedDevice => VMTService.ConnectedDevice;

        public string Serial { get; private set; }
        public bool IsConnected => VMTService.IsConnected;
        public bool IsWriting => VMTService.IsWriting;
        public bool IsReading => VMTService.IsReading;
        public bool IsPolling => VMTService.IsPolling;
        public bool IsScanning => VMTService.IsScanning;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand SaveCommand => _saveCommand;

        public ICommand StartBluetoothCommand
        {
            get
            {
                _startBluetoothCommand = _startBluetoothCommand ?? new MvxCommand(DoStartBluetoothCommand);
                return _startBluetoothCommand;
            }
        }

        private void DoStartBluetoothCommand()
        {
            // Stops the current scan before starting a new one, so running the command again
            // restarts scanning; Serial is null if Init was not called.
            VMTService.StopScanning();
            VMTService.StartScanning(Serial);
        }

        public ICommand BlinkLedsCommand
        {
            get
            {
                _blinkLedsCommand = _blinkLedsCommand ?? new MvxCommand(DoBlinkLedsCommand);
                return _blinkLedsCommand;
            }
        }

        private void DoBlinkLedsCommand()
        {
            VMTService.BlinkLeds();
        }

        public void Init(string serial)
        {
            Serial = serial;
        }

        public void Showing()
        {
            var obs = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => VMTService.PropertyChanged += h, h => VMTService.PropertyChanged -= h);
            // Disposes any earlier subscription so that repeated Showing calls do not forward each
            // service event more than once.
            _propertyChangedSubscription?.Dispose();
            _propertyChangedSubscription = obs.Subscribe(OnServicePropertyChanged);
            StartBluetoothCommand.Execute(null);
        }

        public void Dismissing()
        {
            // The subscription is disposed after Disconnect, so any property changes the service
            // raises synchronously while disconnecting still reach the view.
            VMTService.Disconnect();
            _propertyChangedSubscription?.Dispose();
        }

        private void DoSaveCommand()
        {
            // Reads ConnectedDevice directly, so this expects a device to be present, which the
            // IsConnected guard on the command is meant to ensure.
            var (valid, message) = ConnectedDevice.AreFieldsValid();
            if (!valid)
            {
                var msg = AppStrings.VMTCantSave + "\n" + message;
                // Setting the message and then clearing it makes the view see a one-shot change;
                // because the value goes back to null, the same message appearing again still
                // counts as a change for SetProperty.
                ErrorMessage = msg;
                ErrorMessage = null;
                MetricsManager.TrackEvent("SaveVMTError", new Dictionary<string, string>
                {
                    { "Message", msg}
                });
                return;
            }   
            try
            {
                // Only exceptions thrown synchronously by WriteDevice are caught here.
                VMTService.WriteDevice();
            }
            catch (Exception e)
            {
                ErrorMessage = AppStrings.VMTSaveError;
                MetricsManager.TrackEvent("SaveVMTError", new Dictionary<string, string>
                {
                    { "Message", ErrorMessage },
                    { "Exception", e.ToString()}
                });
                // The message is kept until it has been added to the metrics event, then cleared
                // for the same one-shot reason as above.
                ErrorMessage = null;
            }
        }
    }

}
