/*
 * Declares an asynchronous lock of several series at a given lock time against a
 * TimeSeriesDataContainer. Unlike the neighbouring contracts, its cancellation token has no
 * default and must be passed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

public interface ITimeSeriesLocker
{
    Task LockSeriesAsync(TimeSeriesBase[] series, TimeSeriesDataContainer timeSeriesDataContainer, DateTime lockTime, CancellationToken cancellationToken);
}
