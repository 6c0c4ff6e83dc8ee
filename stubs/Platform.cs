// Stand-in for the Windows Runtime's device and network queries (Windows.Networking.Connectivity,
// Windows.Devices.Input, Windows.Devices.Sensors), not available off Windows: network state from
// System.Net.NetworkInformation, touch from the kernel's input devices, one accelerometer whose
// readings the system (or a test) raises.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Windows.Foundation;

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel { None, LocalAccess, ConstrainedInternetAccess, InternetAccess }

    public sealed class ConnectionProfile
    {
        private readonly NetworkInterface m_interface;

        internal ConnectionProfile(NetworkInterface _interface)
        {
            m_interface = _interface;
        }

        /// <summary>
        /// Internet access needs a default gateway; without one the network is local only.
        /// </summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            if (m_interface.OperationalStatus != OperationalStatus.Up)
            {
                return NetworkConnectivityLevel.None;
            }
            return m_interface.GetIPProperties().GatewayAddresses.Any()
                ? NetworkConnectivityLevel.InternetAccess : NetworkConnectivityLevel.LocalAccess;
        }
    }

    public static class NetworkInformation
    {
        /// <summary>
        /// The first interface that is up and not loopback, preferring one with a gateway; null
        /// when there is none.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            NetworkInterface found = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Any())
                .FirstOrDefault();
            return found == null ? null : new ConnectionProfile(found);
        }
    }
}

namespace Windows.Devices.Input
{
    public sealed class TouchCapabilities
    {
        private const string InputDevices = "/proc/bus/input/devices";

        /// <summary>
        /// 1 when an input device of the machine names itself a touchscreen.
        /// </summary>
        public int TouchPresent
        {
            get
            {
                return File.Exists(InputDevices) && File.ReadLines(InputDevices)
                    .Any(l => l.StartsWith("N: Name=") && l.IndexOf("touch", StringComparison.OrdinalIgnoreCase) >= 0) ? 1 : 0;
            }
        }
    }
}

namespace Windows.Devices.Sensors
{
    public sealed class AccelerometerReading
    {
        public AccelerometerReading(double _x, double _y, double _z)
        {
            AccelerationX = _x;
            AccelerationY = _y;
            AccelerationZ = _z;
        }

        public double AccelerationX { get; }
        public double AccelerationY { get; }
        public double AccelerationZ { get; }
    }

    public sealed class AccelerometerReadingChangedEventArgs
    {
        public AccelerometerReadingChangedEventArgs(AccelerometerReading _reading)
        {
            Reading = _reading;
        }

        public AccelerometerReading Reading { get; }
    }

    public sealed class Accelerometer
    {
        private static readonly Accelerometer ms_default = new Accelerometer();

        public uint MinimumReportInterval
        {
            get { return 16; }
        }

        public uint ReportInterval { get; set; }

        public TypedEventHandler<Accelerometer, AccelerometerReadingChangedEventArgs> ReadingChanged;

        public static Accelerometer GetDefault()
        {
            return ms_default;
        }
    }
}
