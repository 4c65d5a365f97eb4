/*
 * Returns the last forecast sample of a modeled double time series at a UTC time. The lookup is
 * delegated to the base class, and a warning is logged when no sample exists.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.TimeSeries.ForecastTimeSeries
{
    public class ModelFutureFallbackTimeSeriesService : ModelFutureFallbackTimeSeriesServiceBase, IModelFutureFallbackTimeSeriesService
    {
        private readonly ILogger<FutureFallbackTimeSeriesService> logger;

        public ModelFutureFallbackTimeSeriesService(ILogger<FutureFallbackTimeSeriesService> logger)
        {
            this.logger = ValidationHelper.IsNotNull(logger);
        }

        /// <summary>
        /// Both arguments are checked through ValidationHelper before the lookup. A null result is
        /// logged but still returned, so callers must handle null.
        /// </summary>
        public async Task<DataSample<double>?> GetDataSampleAsync(TimeSeriesBase<double> modeledTimeSeries, DateTime time, CancellationToken cancellationToken = default)
        {
            _ = ValidationHelper.IsNotNull(modeledTimeSeries);
            _ = ValidationHelper.IsUtcDateTime(time);

            var result = await this.GetLastForecastDataSampleAsync<double>(modeledTimeSeries, time, cancellationToken);
            if (result == null)
            {
                // The message template placeholders are filled by position, so {0} takes the name
                // and {1} the id.
                this.logger.LogWarning("No forecast data samples found for time series {0} ({1}).", modeledTimeSeries.Name, modeledTimeSeries.Id);
            }

            return result;
        }
    }
}
