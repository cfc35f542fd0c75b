// Stands in for the NuGet package Xam.Plugin.Connectivity (Plugin.Connectivity): CrossConnectivity.Current.IsConnected.
// Reports this machine's network state (any interface up, loopback included) unless env DIPENDENTE_OFFLINE=1 says offline.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly IConnectivity current = new ConnectivityImplementation();
        public static bool IsSupported => true;
        public static IConnectivity Current => current;
    }

    public class ConnectivityImplementation : IConnectivity
    {
        /// <summary>Env DIPENDENTE_OFFLINE=1 (or "true") makes the device offline; read at each call.</summary>
        public static bool OfflineBySetting
        {
            get
            {
                var v = Environment.GetEnvironmentVariable("DIPENDENTE_OFFLINE");
                return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsConnected
        {
            get
            {
                if (OfflineBySetting) return false;
                try
                {
                    return NetworkInterface.GetAllNetworkInterfaces()
                        .Any(n => n.OperationalStatus == OperationalStatus.Up
                               || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down));
                }
                catch (NetworkInformationException)
                {
                    return NetworkInterface.GetIsNetworkAvailable();
                }
            }
        }
    }
}
