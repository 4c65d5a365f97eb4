/*
 * Lists the reductions from 3D to 2D spatial data (Minimum, Maximum, Sum and Average) as
 * data-contract values 0 to 3.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public enum Spatial3DToSpatial2DComputeType
    {
        [EnumMember]
        Minimum,

        [EnumMember]
        Maximum,

        [EnumMember]
        Sum,

        [EnumMember]
        Average
    }
}
