/*
 * Declares asynchronous reads of double samples from a scalar time series. The first method reads
 * one sample at a given time. The second reads an array over a start–end window whose kind is set
 * by DataSamplesTypes, with a separate query time and an optional snapshot time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.TimeSeries;

public interface IFutureFallbackTimeSeriesService
{
    /// <summary>
    /// Only the series and the time are required, because isSnapshotMode defaults to false and the
    /// token defaults to none.
    /// </summary>
    Task<FendaVia.Em2s.TimeSeries.DataSample<double>> GetDataSampleAsync(FendaVia.Em2s.TimeSeries.TimeSeriesBase<double> timeSeries,
        DateTime time, bool isSnapshotMode = false, CancellationToken cancellationToken = default);
    Task<FendaVia.Em2s.TimeSeries.DataSample<double>[]> GetDataSamplesAsync(FendaVia.Em2s.TimeSeries.TimeSeriesBase<double> timeSeries,
        DateTime queryTime, DateTime startTime, DateTime endTime, DataSamplesTypes dataSamplesType,
        DateTime? snapshotTime, CancellationToken cancellationToken = default);
}
