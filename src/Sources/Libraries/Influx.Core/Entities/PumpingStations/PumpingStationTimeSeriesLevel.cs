/*
 * A pumping-station level read from a single scalar series. The series is held in a persisted,
 * serialized ScalarTimeSeriesReference created in the constructor, and LevelTimeSeries reads and
 * writes that reference's Instance.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(PumpingStationTimeSeriesLevel))]
    [DataContract(Name = nameof(PumpingStationTimeSeriesLevel), Namespace = NamespaceConstant.Value)]
    [ExcludeFromCodeCoverage]
    public class PumpingStationTimeSeriesLevel : PumpingStationLevelBase
    {
        public PumpingStationTimeSeriesLevel()
        {
            this.LevelTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }

        public ScalarTimeSeries LevelTimeSeries
        {
            get => this.LevelTimeSeriesReference.Instance;
            set => this.LevelTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Its DataMember gives no explicit Name, so the property name itself is the serialized
        /// name.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LevelsTimeSeries))]
        [ConfigurationPersistable]
        [DataMember]
        private ScalarTimeSeriesReference LevelTimeSeriesReference { get; set; }
    }
}
