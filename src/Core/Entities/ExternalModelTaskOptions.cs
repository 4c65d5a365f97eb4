/*
 * A data-contract carrier with no behavior: its six properties are all serialized members, and the
 * empty constructor leaves them at their defaults (default DateTime, zero minutes, both flags
 * false, null arguments), so callers must set every value they rely on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = "ExternalModelTaskOptions", Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModelTaskOptions")]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ExternalModelTaskOptions : TaskUserParameters
    {
        public ExternalModelTaskOptions()
        {
        }

        [DataMember]
        public DateTime TimeOfForecast { get; set; }

        [DataMember]
        public int HindcastMinutes { get; set; }

        [DataMember]
        public int ForecastMinutes { get; set; }

        [DataMember]
        public bool SupportsHotStart { get; set; }

        [DataMember]
        public bool ColdStart { get; set; }

        [DataMember]
        public string CommandLineArguments { get; set; }
    }
}
