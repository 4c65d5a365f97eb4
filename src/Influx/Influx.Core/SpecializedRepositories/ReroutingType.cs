using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Identifie the type of regulation operated by the reroute between 0 and 1 (0% to 100%).
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [Flags]
    public enum ReroutingModes
    {
        /// <summary>
        ///     Use the max flow asked by others downstream links
        /// </summary>
        [EnumMember]
        Ratio = 1,

        /// <summary>
        ///     Use the configured  max flow
        /// </summary>
        [EnumMember]
        Flow = 2,
    }
}
