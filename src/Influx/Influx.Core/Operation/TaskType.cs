/*
 * Defines task kinds as a data contract with explicit values. Other is 0, so it is the default.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Operation
{
    [DataContract(Name = "TaskType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public enum TaskType
    {
        [EnumMember] Other = 0,
        [EnumMember] Inspect = 1,
        [EnumMember] Clean = 2,
        [EnumMember] Repair = 3
    }
}
