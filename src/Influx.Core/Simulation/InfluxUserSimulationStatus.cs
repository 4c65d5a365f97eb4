/*
 * Defines user simulation status flags, each a distinct bit so several can be combined, and
 * serialized to JSON by name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendaVia.Influx.Simulation
{
    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InfluxUserSimulationStatus
    {
        /// <summary>
        /// Zero, so it stands for no flag set; it is also the default value.
        /// </summary>
        None = 0x0,

        Created = 0x1,

        NotYetSimulated = 0x2,

        Simulated = 0x4,

        AssignedToRealTime = 0x8,

        Expired = 0x10,

        Error = 0x20,

        Modified = 0x40
    }
}
