/*
 * Lists the two gate flow shapes as data-contract enum values, with Rectangular as 0 and Circular
 * as 1.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public enum GateFlowShape
    {
        [EnumMember]
        Rectangular = 0,
        [EnumMember]
        Circular = 1
    }
}
