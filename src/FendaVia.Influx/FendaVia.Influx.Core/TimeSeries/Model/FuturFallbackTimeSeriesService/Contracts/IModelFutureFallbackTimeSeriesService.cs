/*
 * Declares an asynchronous read of one double sample from a modeled scalar time series at a given
 * time, which an optional token can cancel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    public interface IModelFutureFallbackTimeSeriesService
    {
        Task<DataSample<double>> GetDataSampleAsync(TimeSeriesBase<double> modeledTimeSeries, DateTime time, CancellationToken cancellationToken = default);
    }
}
