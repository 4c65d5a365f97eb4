/*
 * Supplies a fixed volume fluctuation that is the same at every time, as the constant-value form
 * of VolumeFluctuationInput.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    [DataContract(Namespace = InfluxDataContext.InfluxDataContextVersion1_0_0)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeFluctuationDouble))]
    public class VolumeFluctuationDouble: VolumeFluctuationInput
    {
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeFluctuation))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        public double VolumeFluctuation { get; set; }

        public VolumeFluctuationDouble() : base()
        {
            this.VolumeFluctuation = 0;
        }

        /// <summary>
        /// The time argument is ignored and the result is never null, unlike the series-based
        /// input, which can return null.
        /// </summary>
        public override double? GetVolume(DateTime time)
        {
            return VolumeFluctuation;
        }

    }
}
