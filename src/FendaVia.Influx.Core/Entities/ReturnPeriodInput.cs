/*
 * Holds one point of a return period curve: the accumulation reached over an accumulation period.
 * ComputeReturnPeriodRank looks these points up by period or interpolates between them.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;


namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Contains all input values needed to create a return period chart.
    /// </summary>
    [DataContract(Namespace = Consts.XmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ReturnPeriod))]
    public class ReturnPeriodInput
    {
        /// <summary>
        /// This is the lookup key within a curve, and it is compared to the observed period in
        /// whole TimeSpan units.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Period))]
        public TimeSpan AccumulationPeriod { get; set; }

        /// <summary>
        /// Accumulation for this period. An observation must be strictly greater than it to exceed
        /// the curve.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Accumulation))]
        public double Accumulation { get; set; }
    }
}
