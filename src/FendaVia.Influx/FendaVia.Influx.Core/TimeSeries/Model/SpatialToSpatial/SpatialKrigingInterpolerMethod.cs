/*
 * Lists the kriging models Spherical, Exponential and Gaussian as data-contract enum values 0, 1
 * and 2.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries.SpatialToSpatial
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public enum SpatialKrigingInterpolerMethod
    {
        [EnumMember]
        Spherical,
        [EnumMember]
        Exponential,
        [EnumMember]
        Gaussian
    }
}
