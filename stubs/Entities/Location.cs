// Stand-in for the Em2s platform's geographic positions (WGS84 latitude / longitude).
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class Location : IEquatable<Location>
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        public bool Equals(Location other) => other is not null && Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => Equals(obj as Location);

        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

        public override string ToString() => FormattableString.Invariant($"{Latitude}, {Longitude}");
    }

    /// <summary>An entity placed on the map.</summary>
    public partial interface ILocalizableEntity : IEntityBase
    {
        Location Location { get; }
    }
}

namespace FendaVia.Em2s
{
    /// <summary>A planar (projected) or 3D coordinate.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class Coordinate
    {
        public Coordinate()
        {
        }

        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Coordinate(double x, double y, double z)
            : this(x, y)
        {
            Z = z;
        }

        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }

        [DataMember]
        public double Z { get; set; }

        /// <summary>The coordinate of a geographic position (X: longitude, Y: latitude).</summary>
        public static Coordinate FromLocation(Location location)
        {
            ValidationHelper.IsNotNull(location);
            return location is Location3D location3D
                ? new Coordinate(location.Longitude, location.Latitude, location3D.Altitude)
                : new Coordinate(location.Longitude, location.Latitude);
        }

        /// <summary>The geographic position of the coordinate (X: longitude, Y: latitude).</summary>
        public Location ToLocation() => new Location(Y, X);

        public override string ToString() => FormattableString.Invariant($"{X}, {Y}, {Z}");
    }
}

namespace FendaVia.Em2s
{
    /// <summary>A geographic position with an altitude.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class Location3D : Location
    {
        public Location3D()
        {
        }

        public Location3D(double latitude, double longitude, double altitude)
            : base(latitude, longitude)
        {
            Altitude = altitude;
        }

        [DataMember]
        public double Altitude { get; set; }

        public override string ToString() => FormattableString.Invariant($"{Latitude}, {Longitude}, {Altitude}");
    }
}
