/*
 * Abstract base for a volume fluctuation read at a given time; derived types return a volume for
 * that time, or null.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities.Models
{
    [DataContract(Namespace = InfluxDataContext.InfluxDataContextVersion1_0_0)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeFluctuationInput))]
    public abstract class VolumeFluctuationInput
    {
        public abstract double? GetVolume(DateTime time);

        protected VolumeFluctuationInput()
        {
        }
    }
}
