/*
 * One point of a manual rainfall input: a duration in minutes paired with an intensity in
 * millimetres per hour, both serialized and persisted with the configuration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Rain
{
	[DataContract(Name = nameof(ManualProjectEntityRainfallElement), Namespace = InfluxNamespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ManualProjectEntityRainfallElement))]
    public class ManualProjectEntityRainfallElement
	{
        #region Constructors

        public ManualProjectEntityRainfallElement()
        {
        }
        #endregion


        #region Properties & fields

        /// <summary>
        /// Within one input, no two elements may share a duration. RainProject reports duplicates
        /// during validation and sorts the elements by this value on save.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DurationUnitMin))]
        public double DurationMinutes { get; set; }

        /// <summary>
        /// This is a rate, not an accumulated depth. No range is enforced here.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ValueUnitMillimetersPerHour))]
        public double ValueMillimetersPerHour { get; set; }

		#endregion
	}
}
