/*
 * Abstract base for models that expose output time series and report which series to purge. The
 * purge set is the model's descendant series plus whatever a subclass adds through the virtual
 * hook, with nulls removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = "Model", Namespace = Consts.DataContractNamespace)]
    public abstract class Model : InfluxEntityTask, IPurgeableModel, IModelWithOutputSeries
    {
        [ConfigurationPersistable]
        public string ModelVersion { get; set; }

        public abstract IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);

        public IEnumerable<ITimeSeriesBase> GetTimeSeriesToPurge(IExecutionEntityStore entityStore)
        {
            var timeSeries = EntitiesHelper.GetDescendantTimeSeries(this, entityStore).ToList();

            timeSeries.AddRange(GetAdditionalTimeSeriesToPurge(entityStore));

            // Nulls are dropped only after merging, so neither the descendant lookup nor an
            // override of the additional-series hook has to filter them.
            return timeSeries.Where(x => x != null);
        }

        public virtual IEnumerable<ITimeSeriesBase> GetAdditionalTimeSeriesToPurge(IExecutionEntityStore entityStore)
        {
            return Array.Empty<ITimeSeriesBase>();
        }

    }
}
