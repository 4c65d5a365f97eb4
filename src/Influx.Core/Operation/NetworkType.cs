#region Using Directives

using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

#endregion

namespace FendaVia.Influx.Operation
{
    /// <summary>
    ///     Identify the type of network for a given element.
    /// </summary>
    [DataContract(Name = "NetworkType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public enum NetworkType
    {
        [EnumMember] Storm = 1,
        [EnumMember] Sanitary = 2,
        [EnumMember] Combined = 3,
        /// <summary>
        /// Listed last but valued 0, so it is what an unset NetworkType field holds.
        /// </summary>
        [EnumMember] Unknown = 0
    }
}
