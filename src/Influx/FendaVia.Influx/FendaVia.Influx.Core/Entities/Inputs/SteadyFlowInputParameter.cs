/*
 * Configures one averaging window of a steady-flow input. Duration sets the window span, and Ratio
 * is passed into each InputAverage. MaxAllowedGap decides whether the windowed aggregate is valid,
 * the conditions are checked against the pooled average, and the output series receives that
 * average. Duration and MaxAllowedGap both default to one hour.
 */
namespace FendaVia.Influx.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Parameter))]
    public class SteadyFlowInputParameter
    {
        public SteadyFlowInputParameter()
        {
            Duration = TimeSpan.FromHours(1);
            Ratio = 1;
            OutputTimeSeriesReference = new ScalarTimeSeriesReference();
            Conditions = new List<ConfigurationCondition>();
            MaxAllowedGap = TimeSpan.FromHours(1);
        }


        /// <summary>
        /// Duration also pairs windowed values with this parameter and identifies its generated
        /// output series.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Duration))]
        [PositiveValue(false)]
        public TimeSpan Duration { get; set; }
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Ratio))]
        public double Ratio { get; set; }
        /// <summary>
        /// Not a data member itself; the private reference below is serialized under this name.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public FendaVia.Em2s.TimeSeries.ScalarTimeSeries OutputTimeSeries
        {
            get { return OutputTimeSeriesReference.Instance; }
            set { OutputTimeSeriesReference.Instance = value; }
        }
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Conditions))]
        public List<ConfigurationCondition> Conditions { get; set; }
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MaxAllowedGap))]
        public TimeSpan MaxAllowedGap { get; set; }

        [DataMember(Name = nameof(OutputTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OutputTimeSeries))]
        private ScalarTimeSeriesReference OutputTimeSeriesReference { get; set; }

        /// <summary>
        /// Data contract deserialization does not run the constructor, so configurations stored
        /// without an output reference would leave it null and OutputTimeSeries would throw; this
        /// recreates an empty reference.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (this.OutputTimeSeriesReference == null) { OutputTimeSeriesReference = new ScalarTimeSeriesReference(); } // Old configurations compatibility
        }
    }
}
