/* Stand-in for Cheesebaron.MvxPlugins.Connectivity (not served here): whether the device is online.
 * The app's server is reached on this machine, so the device starts online unless the environment
 * variable SETUPCOMPANION_CONNECTIVITY says "offline" (or "false"); the host changes IsConnected to
 * go on or off line, which raises PropertyChanged for those watching it. */
using System;
using System.ComponentModel;

namespace Cheesebaron.MvxPlugins.Connectivity
{
    public interface IConnectivity : INotifyPropertyChanged
    {
        bool IsConnected { get; }
    }

    public class ConnectivityState : IConnectivity
    {
        public const string EnvironmentVariable = "SETUPCOMPANION_CONNECTIVITY";

        private readonly object _lock = new object();
        private bool _isConnected;

        public ConnectivityState() : this(ConnectedFromEnvironment())
        {
        }

        public ConnectivityState(bool isConnected)
        {
            _isConnected = isConnected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsConnected
        {
            get
            {
                lock (_lock)
                {
                    return _isConnected;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_isConnected == value)
                    {
                        return;
                    }

                    _isConnected = value;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            }
        }

        public static bool ConnectedFromEnvironment()
        {
            var text = Environment.GetEnvironmentVariable(EnvironmentVariable)?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return !(string.Equals(text, "offline", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase)
                || text == "0");
        }
    }
}
