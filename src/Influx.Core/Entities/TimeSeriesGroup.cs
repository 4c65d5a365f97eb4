/*
 * Groups scalar time series for later calculation. The series are kept in a private, persisted
 * entity collection that is exposed as a list, and validation rejects a group that holds the same
 * series twice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Describes a list of time series used for further calculation.
    /// </summary>
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    [LocalizableDisplayName(typeof(EntitiesResources), "TimeSeriesGroup")]
    public class TimeSeriesGroup : InfluxEntity
    {
        public TimeSeriesGroup()
        {
            TimeSeriesCollection = new EntityCollection<ScalarTimeSeries>();
        }

        /// <summary>
        /// The property describes the list of time series.
        /// </summary>

        [ConfigurationPersistable]
        [DataMember(Name = "TimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "TimeSeries")]
        private EntityCollection<ScalarTimeSeries> TimeSeriesCollection { get; set; }

        public IList<ScalarTimeSeries> TimeSeries => TimeSeriesCollection.Collection;

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Duplicates are found by Id: for series a, b, a there are 2 distinct ids against 3
            // entries, so one error is added no matter how many duplicates exist.
            if (TimeSeriesCollection.Select(ts => ts.Id).Distinct().Count() != TimeSeriesCollection.Count())
            {
                context.AddError(EntitiesResources.ErrorTimeSeriesGroupTimeSeriesMustBeUnique);
            }
        }
    }
}
