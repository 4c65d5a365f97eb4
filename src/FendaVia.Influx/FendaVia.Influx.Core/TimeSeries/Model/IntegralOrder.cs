/*
 * Lists the two integral orders as a data-contract enum whose members take the implicit values 0
 * and 1.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/client/1.0.0")]
    public enum IntegralOrder
    {
        [EnumMember]
        Rectangle,
        [EnumMember]
        Trapezis
    }
}
