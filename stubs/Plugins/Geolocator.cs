// Stand-in for Xam.Plugin.Geolocator: the phone's GPS. It listens only when asked to, and each fix
// the device feeds in goes to PositionChanged while it listens.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; private set; }
    }

    public class ListenerSettings
    {
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static DeviceGeolocator Current { get; } = new DeviceGeolocator();
    }

    public class DeviceGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening { get; private set; }

        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// This stub ignores minimumTime, minimumDistance, includeHeading and listenerSettings and
        /// only sets IsListening, so every fix fed to ReportPosition while listening is raised; the
        /// plugin passes the time and distance limits to the platform's location service.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        /// <summary>Called by the device with each GPS fix.</summary>
        public void ReportPosition(Position position)
        {
            if (IsListening) PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }
}
