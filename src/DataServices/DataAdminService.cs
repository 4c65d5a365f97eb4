/*
 * Runs two admin operations on the time series in the entity store. Recompute gives every series
 * that has a Source to a compute dispatcher made by the factory, for one time window. Export looks
 * up one series by id and writes a spatial or 2D vector spatial series to a NetCDF file, using one
 * of two private helpers by type. Both helpers share the same steps: a rectangular-grid check, a
 * choice between observed and best samples, and a write in day-sized chunks to one writer.
 */
namespace FendaVia.Influx.DataServices
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.TimeSeries;

    public class DataAdminService : IDataAdminService
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        private readonly IExecutionEntityStore entityStore;
        private readonly FendaVia.Influx.DataScience.INetCDFService netCDFService;
        private readonly IComputeDispatcherFactory computeDispatcherFactory;
        public DataAdminService(
            IComputeDispatcherFactory computeDispatcherFactory,
            IExecutionEntityStore entityStore,
            FendaVia.Influx.DataScience.INetCDFService netCDFService)
        {
            ValidationHelper.IsNotNull(computeDispatcherFactory, nameof(computeDispatcherFactory));
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsNotNull(netCDFService, nameof(netCDFService));

            this.computeDispatcherFactory = computeDispatcherFactory;
            this.entityStore = entityStore;
            this.netCDFService = netCDFService;
        }

        /// <summary>
        /// Recomputes the sourced time series.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public void RecomputeSourcedTimeSeries(DateTime startTime, DateTime endTime)
        {
            // If the start time is greater than the UTC time, set the end time
            if (startTime > DateTime.UtcNow)
            {
                // Only endTime is replaced; startTime is kept as given, so the window ends at the
                // current UTC time.
                endTime = DateTimeHelper.UtcNowInSeconds;
            }

            TraceSource.TraceInformation($"Manual recomputation from {startTime} to {endTime}");
            // Series whose Source is null are left out. ToList fixes the set of series before the
            // dispatcher is created.
            var timeSeriesIterator = entityStore.GetEntities<TimeSeriesBase>()
                .Where(ts => ts.Source != null).ToList();

            TraceSource.TraceInformation($"Start computes loops from {startTime} to {endTime}");
            // The using block disposes the dispatcher once AppendObservedCompute returns, so the
            // end trace is written after disposal.
            using (var computeDispatcher = computeDispatcherFactory.Create("Web admin command / Recompute", true))
            {
                computeDispatcher.AppendObservedCompute(startTime, endTime, timeSeriesIterator);
            }

            TraceSource.TraceInformation($"End of manual recomputation from {startTime} to {endTime}");
        }

        public void ExportSpatialData(Guid timeSeriesId, DateTime startTime, DateTime endTime, string fileName)
        {
            // A missing id gives an InvalidOperationException before any tracing.
            var entity = entityStore.GetEntity<TimeSeriesBase>(timeSeriesId);
            if (entity == null)
            {
                throw new InvalidOperationException($"The time series {timeSeriesId} does not exist");
            }

            TraceSource.TraceInformation($"Generation of NetCDF file from {startTime} to {endTime} for {entity.Name}");
            // The start trace has already been written when an unsupported type throws below.
            if (entity is SpatialTimeSeries spatialTimeSeries)
            {
                ExportSpatialDataField(fileName, spatialTimeSeries, startTime, endTime);
            }
            else if (entity is SpatialVector2DTimeSeries spatialVector2DTimeSeries)
            {
                ExportSpatialVector2DField(fileName, spatialVector2DTimeSeries, startTime, endTime);
            }
            else
            {
                throw new InvalidOperationException($"The time series {entity.Name} is not supported.");
            }

            TraceSource.TraceInformation($"NetCDF file generated {fileName}");
        }

        private void ExportSpatialDataField(string fileName, SpatialTimeSeries timeSeries, DateTime start, DateTime end)
        {
            // Any grid type other than RectangularSpatialGrid is rejected before a writer is
            // created.
            if (!(timeSeries.SpatialGrid is FendaVia.Influx.Spatial.RectangularSpatialGrid))
            {
                throw new InvalidOperationException($"The time series {timeSeries.Name} doesn't have a valid spatial grid");
            }

            // Example with start Jan 1 and end Jan 3. If GetDataSample(end) returns a sample at
            // Jan 2, observed samples are read. If it returns one at Dec 31, or null, best samples
            // are read instead.
            var forceRawValues = true;
            var lastSample = timeSeries.GetDataSample(end);
            if (lastSample != null && lastSample.Time >= start)
            {
                forceRawValues = false;
            }

            var writer = netCDFService.CreateWriter(fileName, DimensionPattern.XYZT);

            // Chunks are one day long, and the last one is cut at end. Example: start Jan 1 00:00
            // and end Jan 3 12:00 give Jan 1–2, Jan 2–3 and Jan 3 00:00–12:00. If end falls on a
            // day boundary, the last chunk has zero length, running from end to end. If start is
            // after end, nothing is written.
            for (var groupStart = start; groupStart <= end; groupStart = groupStart.AddDays(1))
            {
                var currentStart = groupStart;
                var currentEnd = groupStart.AddDays(1);
                if (currentEnd > end)
                {
                    currentEnd = end;
                }

                TraceSource.TraceVerbose($"Writing data to NetCDF file '{fileName} from {currentStart} to {currentEnd} ");

                // The same source is used for every chunk, because it is chosen once above. The
                // false argument leaves out the sample before currentStart.
                var dataSamples = forceRawValues
                               ? (timeSeries.GetBestDataSamples(currentStart, currentEnd, false, true, TimeSeriesExtensionQueryFlags.Empty))
                               : (timeSeries.GetDataSamples(currentStart, currentEnd, false, TimeSeriesExtensionQueryFlags.Empty));
                // Each chunk is added to the same writer, so the file holds the chunks in time
                // order.
                writer.WriteSpatialDataSamples(timeSeries, dataSamples);
            }
        }

        /// <summary>
        /// Applies the same grid check, source choice and day-by-day chunking as
        /// ExportSpatialDataField, to 2D vector series.
        /// </summary>
        private void ExportSpatialVector2DField(string netCDFFileName, SpatialVector2DTimeSeries timeSeries, DateTime start, DateTime end)
        {
            if (!(timeSeries.SpatialGrid is FendaVia.Influx.Spatial.RectangularSpatialGrid))
            {
                throw new InvalidOperationException($"The time series {timeSeries.Name} doesn't have a valid spatial grid");
            }

            var forceRawValues = true;
            // Decides raw versus observed with the same rule as the scalar field export: observed
            // only when the sample returned for end is at or after start.
            var lastSample = timeSeries.GetDataSample(end);
            if (lastSample != null && lastSample.Time >= start)
            {
                forceRawValues = false;
            }

            var writer = netCDFService.CreateWriter(netCDFFileName, DimensionPattern.XYZT);

            // Uses the same day chunking as above, including the zero-length last chunk when end
            // falls on a day boundary.
            for (var groupStart = start; groupStart <= end; groupStart = groupStart.AddDays(1))
            {
                var currentStart = groupStart;
                var currentEnd = groupStart.AddDays(1);
                if (currentEnd > end)
                {
                    currentEnd = end;
                }

                TraceSource.TraceVerbose($"Writing data to NetCDF file '{netCDFFileName} from {currentStart} to {currentEnd} ");

                var spatialVector2DSamples = forceRawValues
                                          ? (timeSeries.GetBestDataSamples(currentStart, currentEnd, false, true, TimeSeriesExtensionQueryFlags.Empty))
                                          : (timeSeries.GetDataSamples(currentStart, currentEnd, false, TimeSeriesExtensionQueryFlags.Empty));
                writer.WriteSpatialDataSamples(timeSeries, spatialVector2DSamples);
            }
        }
    }
}
