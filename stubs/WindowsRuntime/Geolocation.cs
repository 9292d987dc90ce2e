// STAND-IN for the Windows Runtime host (see WindowsRuntime.csproj): a location device that
// reports the position a test sets with Geolocator.SetPosition (called by reflection).
using System;
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Geolocation
{
    public enum PositionStatus { Ready = 0, Initializing = 1, NoData = 2, Disabled = 3, NotInitialized = 4, NotAvailable = 5 }

    public struct BasicGeoposition
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }

    public sealed class Geopoint
    {
        private readonly BasicGeoposition m_Position;
        public Geopoint(BasicGeoposition position) { m_Position = position; }
        public BasicGeoposition Position { get { return m_Position; } }
    }

    public sealed class Geocoordinate
    {
        internal Geocoordinate(BasicGeoposition position, DateTimeOffset timestamp)
        {
            Point = new Geopoint(position);
            Timestamp = timestamp;
        }
        public Geopoint Point { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }
        public double? Speed { get { return null; } }
        public double? Heading { get { return null; } }
    }

    public sealed class Geoposition
    {
        internal Geoposition(Geocoordinate coordinate) { Coordinate = coordinate; }
        public Geocoordinate Coordinate { get; private set; }
    }

    public sealed class PositionChangedEventArgs
    {
        internal PositionChangedEventArgs(Geoposition position) { Position = position; }
        public Geoposition Position { get; private set; }
    }

    public sealed class StatusChangedEventArgs
    {
        internal StatusChangedEventArgs(PositionStatus status) { Status = status; }
        public PositionStatus Status { get; private set; }
    }

    public sealed class Geolocator
    {
        private static readonly List<Geolocator> s_Locators = new List<Geolocator>();

        public Geolocator()
        {
            lock (s_Locators)
                s_Locators.Add(this);
        }

        /// <summary>
        /// MovementThreshold is stored but ignored, so every SetPosition reaches PositionChanged;
        /// the Windows Geolocator raises it only after a move beyond the threshold.
        /// </summary>
        public double MovementThreshold { get; set; }

        public event TypedEventHandler<Geolocator, PositionChangedEventArgs> PositionChanged;
        public event TypedEventHandler<Geolocator, StatusChangedEventArgs> StatusChanged;

        /// <summary>The device reports a new fix to every locator.</summary>
        public static void SetPosition(double latitude, double longitude)
        {
            Geoposition position = new Geoposition(new Geocoordinate(new BasicGeoposition() { Latitude = latitude, Longitude = longitude }, DateTimeOffset.Now));
            Geolocator[] locators;
            lock (s_Locators)
                locators = s_Locators.ToArray();
            foreach (Geolocator locator in locators)
            {
                // StatusChanged reports Ready with every fix here even when the status has not
                // changed, unlike Windows, which raises it only on a change of status.
                TypedEventHandler<Geolocator, StatusChangedEventArgs> status = locator.StatusChanged;
                if (status != null)
                    status(locator, new StatusChangedEventArgs(PositionStatus.Ready));
                TypedEventHandler<Geolocator, PositionChangedEventArgs> changed = locator.PositionChanged;
                if (changed != null)
                    changed(locator, new PositionChangedEventArgs(position));
            }
        }
    }
}
