/*
 * Lists two conventions for turning a modulus and a direction into a vector, as a localized
 * data-contract enum with an explicit contract name.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Name = "ModulusDirectionToVectorConvention", Namespace = "http://schemas.influx.example/influx/1.0.0"),
    LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ModulusDirectionToVectorConvention)), Flags]
    public enum ModulusDirectionToVectorConvention
    {
        /// <summary>
        /// The members take implicit values, Meteo 0 and Cartesian 1, so reordering them changes
        /// their numbers.
        /// </summary>
        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Meteo))]
        Meteo,

        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Cartesian))]
        Cartesian
    }
}
