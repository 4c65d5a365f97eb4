using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// A map layer of labels: the measures of monitoring stations whose current value is shown as a label on their
    /// station.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "LabelsLayer")]
    public class MeasuringStationLabelLayer : InfluxEntity
    {
        public MeasuringStationLabelLayer()
        {
            MeasuringStationsCollection = new EntityCollection<MonitoringStationMeasure>();
        }

        /// <summary>
        /// Gets the measures shown as labels.
        /// </summary>
        public IList<MonitoringStationMeasure> MeasuringStations => MeasuringStationsCollection.Collection;

        [DataMember(Name = nameof(MeasuringStations))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "LabelsLayer")]
        private EntityCollection<MonitoringStationMeasure> MeasuringStationsCollection { get; set; }
    }
}
