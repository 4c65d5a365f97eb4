/*
 * Lists the statistics that reduce spatial double values to one scalar, as a data-contract enum
 * with implicit values from Minimum at 0 to ZeroPercentage at 6.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public enum SpatialDoubleToScalarDoubleComputeType
    {
        [EnumMember]
        Minimum,
        [EnumMember]
        Maximum,
        [EnumMember]
        Sum,
        [EnumMember]
        Average,
        [EnumMember]
        StandardDeviation,
        [EnumMember]
        Median,
        [EnumMember]
        ZeroPercentage
    }
}
