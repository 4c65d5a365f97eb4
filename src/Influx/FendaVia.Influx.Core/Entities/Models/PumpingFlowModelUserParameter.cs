/*
 * Carries the options for a user-started pumping flow estimation run: the Start–End window and the
 * selected models, serialized as a data contract. The constructor sets Models to an empty
 * collection, so a new instance has no null Models.
 */
using System;
using FendaVia.Influx.Execution.TasksManagement;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Entities.Models
{
    [DataContract(Namespace = InfluxDataContext.InfluxDataContextVersion1_0_0)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class PumpingFlowModelUserParameter : TaskUserParameters
    {
        public PumpingFlowModelUserParameter()
        {
            this.Models = new Collection<ModelUserParameter>();
        }

        [DataMember()]
        public DateTime Start { get; set; }

        [DataMember()]
        public DateTime End { get; set; }

        [DataMember()]
        public Collection<ModelUserParameter> Models { get; set; }
    }
}
