/*
 * Holds one Wi-Fi network's name, signal strength and security for binding, raising change
 * notifications on each property.
 */
using MvvmCross.Core.ViewModels;

namespace SetupCompanion.Core.ViewModels
{
    public class WifiInfoViewModel : MvxNotifyPropertyChanged
    {
        private string _ssid;
        private int _signalStrength;
        private string _security;

        public string Ssid { get => _ssid; set => SetProperty(ref _ssid, value); }

        public int SignalStrength { get => _signalStrength; set => SetProperty(ref _signalStrength, value); }

        public string Security { get => _security; set => SetProperty(ref _security, value); }

        /// <summary>
        /// Returning the SSID lets lists and pickers show the network name directly.
        /// </summary>
        public override string ToString()
        {
            return Ssid;
        }
    }
}
