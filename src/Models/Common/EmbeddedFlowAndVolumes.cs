/*
 * Flow-and-volumes entity that only adds construction of its flow series reference; everything
 * else comes from FlowAndVolumesBase.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Embedded flow time series.
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Flow")]
    public class EmbeddedFlowAndVolumes : FlowAndVolumesBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EmbeddedFlowAndVolumes()
        {
            // Created here so the flow reference is non-null on a new instance.
            FlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }
    }
}
