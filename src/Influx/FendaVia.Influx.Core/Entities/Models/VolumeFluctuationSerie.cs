/*
 * Reads a volume fluctuation from a scalar time series, returning the valid sample at the
 * requested time, or null when there is none. The series is held through a reference object, which
 * is what gets persisted, while the public VolumeTimeSeries property passes reads and writes
 * through to it.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    [DataContract(Namespace = InfluxDataContext.InfluxDataContextVersion1_0_0)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeFluctuationSerie))]
    public class VolumeFluctuationSerie : VolumeFluctuationInput
    {
        public VolumeFluctuationSerie()
        {
            this.VolumeTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries VolumeTimeSeries
        {
            get
            {
                return VolumeTimeSeriesReference.Instance;
            }
            set
            {
                VolumeTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Serialized under the name VolumeTimeSeries, so stored data uses the public property name
        /// even though the private reference is what is written.
        /// </summary>
        [DataMember(Name = nameof(VolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference VolumeTimeSeriesReference { get; set; }

        public override double? GetVolume(DateTime time)
        {
            DataSample<double> sample = VolumeTimeSeries.GetValidDataSample(time);
            if (sample != null)
            {
                return sample.Value;
            }
            return null;
        }
    }
}
