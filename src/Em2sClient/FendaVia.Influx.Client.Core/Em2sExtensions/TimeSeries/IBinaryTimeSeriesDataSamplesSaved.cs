/*
 * Internal bus event that carries the binary data samples saved for one time-series data
 * container, typed by the sample value.
 */
using System.Collections.Generic;
using Lordetro.Em2s.Bus;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries;

public interface IBinaryTimeSeriesDataSamplesSaved<TValue> : IInternalEvent
{
    IReadOnlyCollection<SavedBinaryTimeSeriesDataSamplesInfo<TValue>> SavedDataSamples { get; }
    TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; }
}
