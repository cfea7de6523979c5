// Stand-in for Xam.Plugin.Connectivity: the phone's network state. Connected at first; the device
// stand-in switches it, and every change raises ConnectivityChanged.
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static DeviceConnectivity Current { get; } = new DeviceConnectivity();
    }

    public class DeviceConnectivity : IConnectivity
    {
        bool _connected = true;

        public bool IsConnected => _connected;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Called by the device when its radio goes on or off.</summary>
        public void SetConnected(bool connected)
        {
            if (_connected == connected) return;
            _connected = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
        }
    }
}
