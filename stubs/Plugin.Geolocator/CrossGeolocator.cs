// Stands in for the NuGet package Xam.Plugin.Geolocator (Plugin.Geolocator + Plugin.Geolocator.Abstractions).
// The device's position comes from env DIPENDENTE_GPS="lat,lon" (invariant culture, read at each call).
// With none set the phone has no fix: GetPositionAsync waits its timeout and is cancelled (TaskCanceledException),
// as the real plugin does on Android; without a timeout it fails with GeolocationException(PositionUnavailable).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error) { Error = error; }
        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly IGeolocator current = new GeolocatorImplementation();
        public static bool IsSupported => true;
        public static IGeolocator Current => current;
    }

    public class GeolocatorImplementation : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;

        /// <summary>The position set by env DIPENDENTE_GPS ("lat,lon"), or null when the device has no fix.</summary>
        public static Position PositionFromSetting()
        {
            var v = Environment.GetEnvironmentVariable("DIPENDENTE_GPS");
            if (string.IsNullOrWhiteSpace(v)) return null;
            var parts = v.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return null;
            return new Position(lat, lon) { Timestamp = DateTimeOffset.Now, Accuracy = 10 };
        }

        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            var ct = token ?? CancellationToken.None;
            ct.ThrowIfCancellationRequested();
            var position = PositionFromSetting();
            if (position != null) return position;
            if (timeout == null) throw new GeolocationException(GeolocationError.PositionUnavailable);
            await Task.Delay(timeout.Value, ct).ConfigureAwait(false);
            throw new TaskCanceledException("No position fix within the timeout.");
        }
    }
}
