/*
 * Holds a two-dimensional vector with settable X and Y and derives its length and polar angle from
 * them.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;

namespace FendaVia.Em2s.TimeSeries;

[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
[Serializable]
public class Vector2D
{
    public Vector2D()
    {
        
    }

    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    public Vector2D(ClientVector2D clientVector2D)
    {
        X = clientVector2D.X.Value.Value;
        Y = clientVector2D.Y.Value.Value;
    }

    [DataMember]
    [ConfigurationPersistable]
    public double X { get; set; }
    
    [DataMember]
    [ConfigurationPersistable]
    public double Y { get; set; }


    public double Length => Math.Sqrt(X * X + Y * Y);
    /// <summary>
    /// The angle is in radians, from -π to π: acos gives 0 to π and the sign of Y picks the
    /// half-plane, so (0, -1) gives -π/2. A zero vector yields NaN, because X / Length is 0 / 0.
    /// </summary>
    public double AngleRadians => Y < 0 ? -Math.Acos(X / Length) : +Math.Acos(X / Length);
}
