/*
 * Defines valve and pump constraint kinds as a serializable data contract. Valve kinds take 0 to 5
 * and pump kinds start at 100, so the two groups stay apart.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.SpecializedRepositories
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [Flags]
    public enum ConstraintType
    {
        /// <summary>
        /// Zero, so it is also the enum's default value.
        /// </summary>
        [EnumMember] ValveClosed = 0,
        [EnumMember] ValveOpened = 1,
        [EnumMember] ValveFixedPosition = 2,
        [EnumMember] ValveFlowRegulation = 3,
        [EnumMember] ValveUpstreamLevelRegulation = 4,
        [EnumMember] ValveDownstreamLevelRegulation = 5,
        [EnumMember] PumpStopped = 100,
        [EnumMember] PumpFlowRegulation = 101
    }
}
