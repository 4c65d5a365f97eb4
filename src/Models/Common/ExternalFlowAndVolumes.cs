/*
 * Flow-and-volumes entity that creates its flow series reference on construction and adds a
 * FlowAndVolumesType setting, serialized under that same name and persisted with the
 * configuration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// External flow time series.
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExternalFlow")]
    public class ExternalFlowAndVolumes : FlowAndVolumesBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ExternalFlowAndVolumes()
        {
            // Set up in the constructor, like EmbeddedFlowAndVolumes, so the reference exists
            // before any caller reads it.
            FlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }

        /// <summary>
        /// Multi-flow Type
        /// </summary>
        [DataMember(Name = "FlowAndVolumesType")]
        [ConfigurationPersistable()]
        [LocalizableDisplayName(typeof(EntitiesResources), "FlowAndVolumesType")]
        public FlowAndVolumesType FlowAndVolumesType{ get; set; }       
    }
}
