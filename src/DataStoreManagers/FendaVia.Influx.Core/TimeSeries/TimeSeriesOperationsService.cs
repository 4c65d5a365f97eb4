/*
 * Saves one double sample from a query to the query's time series, then hands that sample to a
 * compute dispatcher session. The session is created by the injected factory before the save and
 * gets the sample after it. It is disposed when the method ends. A query with no value is stored
 * as a missing sample.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.TimeSeries
{
    internal class TimeSeriesOperationsService : ITimeSeriesOperationsService
    {
        private readonly IComputeDispatcherSessionFactory computeDispatcherSessionFactory;
        private readonly ILogger<TimeSeriesOperationsService> logger;

        public TimeSeriesOperationsService(IComputeDispatcherSessionFactory computeDispatcherSessionFactory, ILogger<TimeSeriesOperationsService> logger)
        {
            ValidationHelper.IsNotNull(computeDispatcherSessionFactory, null);
            ValidationHelper.IsNotNull(logger, null);
            this.computeDispatcherSessionFactory = computeDispatcherSessionFactory;
            this.logger = logger;
        }

        public async Task SaveSampleAsync(SaveDoubleSampleQuery saveSampleQuery, bool deleteExistingSample = false, CancellationToken cancellationToken = default)
        {
            // These checks run before a session is opened, so a rejected query creates nothing.
            ValidationHelper.HasNoMillisecond(saveSampleQuery.Time, nameof(saveSampleQuery.Time));
            ValidationHelper.IsNotNull(saveSampleQuery.TimeSeries, nameof(saveSampleQuery.TimeSeries));

            List<DataSample<double>> samples = new() { CreateSampleFromQuery(saveSampleQuery) };

            // The using disposes the session on exit, even if the save throws;
            // deleteExistingSample is passed only to the factory.
            using var computeDispatcher = computeDispatcherSessionFactory.Create(logger, deleteExistingSample);

            await saveSampleQuery.TimeSeries.SaveDataSamplesAsync(samples);

            // Skipped if the save throws; the same one-element list that was saved is appended.
            computeDispatcher.AppendObservedCompute(samples, saveSampleQuery.TimeSeries);
        }

        private DataSample<double> CreateSampleFromQuery(SaveDoubleSampleQuery saveSampleQuery)
        {
            // With Value null at 10:00:00 this gives a missing sample at 10:00:00, while 2.5 gives
            // a raw sample of 2.5.
            if (!saveSampleQuery.Value.HasValue) 
            {
                return DataSampleHelper.CreateMissing<double>(saveSampleQuery.Time);
            }

            return DataSampleHelper.CreateRaw(saveSampleQuery.Time, saveSampleQuery.Value.Value, true);
        }
    }
}
