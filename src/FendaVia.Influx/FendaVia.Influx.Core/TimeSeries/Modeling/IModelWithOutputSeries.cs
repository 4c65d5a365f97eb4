/*
 * Declares how a model reports its output series, as a read-only list of ITimeSeriesBase resolved
 * through an IExecutionEntityStore.
 */
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.TimeSeries
{
    public interface IModelWithOutputSeries
    {
        IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);
    }
}
