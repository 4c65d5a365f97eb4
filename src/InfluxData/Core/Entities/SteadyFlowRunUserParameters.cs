/*
 * Serializable user options for a manual steady-flow run: a start time, an end time and the models
 * to compute. Models starts as an empty collection, so callers can add to it without a null check.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [ExcludeFromCodeCoverage]
    public class SteadyFlowRunUserParameters : TaskUserParameters
    {
        public SteadyFlowRunUserParameters()
        {
            Models = new Collection<ModelUserParameter>();
        }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public Collection<ModelUserParameter> Models { get; set; }
    }
}
