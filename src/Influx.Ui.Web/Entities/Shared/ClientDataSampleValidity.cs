/*
 * Client-side sample validity, a data contract in the influx client schema namespace; every member
 * is an EnumMember, so data-contract serialization writes Valid, Invalid or Missing by name.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/client/1.0.0")]
    public enum ClientDataSampleValidity
    {
        /// <summary>
        /// Valid
        /// </summary>
        [EnumMember]
        Valid = 0,

        /// <summary>
        /// Invalid
        /// </summary>
        [EnumMember]
        Invalid = 1,

        /// <summary>
        /// Missing
        /// </summary>
        [EnumMember]
        Missing = 2
    }
}
