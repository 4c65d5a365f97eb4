/*
 * Runs one acquisition pass for a web API data connector. It works out the start of the time
 * window, acquires each of the connector's time series separately, then hands every successful
 * result to a compute dispatcher for that window. A failure on one series is recorded and the loop
 * moves on, so other series are still acquired; the collected errors are traced once at the end.
 * The elapsed time and the number of successful results are traced when the pass finishes.
 */
using System.Diagnostics;
using System.Text;
using FendaVia.Em2s;
using FendaVia.Em2s.Connectors.Em2sWebApi;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.DataConnectors
{
    internal sealed class Em2SWebApiConnectorTask : ITask
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        private readonly Em2sWebApiDataConnector connector;

        public Em2SWebApiConnectorTask(Em2sWebApiDataConnector connector)
        {
            this.connector = connector;
        }

        public void Execute(IInfluxTaskExecutionContext context)
        {
            // A run that is already cancelled does nothing, not even the start trace.
            if (context.CancellationToken.IsCancellationRequested) return;

            TraceSource.TraceInformation(EntitiesResources.StartingAcquisitionOf.FormatCurrentCulture(connector.Name));

            var executionContext = context.ServiceProvider.GetService<Em2s.Execution.IExecutionContext>();

            var lastAcquisitionTime = connector.LastAcquisitionTime;
            var currentTime = context.CurrentTime;

            if (connector.FirstAcquisitionStrategy != null)
            {
                var firstAcquisitionTime = connector.FirstAcquisitionStrategy.GetStartTime(currentTime);
                // The strategy sets a floor on the window start. With no previous acquisition, or
                // one earlier than the strategy's start, the window begins at the strategy's start
                // instead; for example, last 01:00 and strategy start 03:00 gives 03:00.
                if (!lastAcquisitionTime.HasValue || lastAcquisitionTime < firstAcquisitionTime)
                    lastAcquisitionTime = firstAcquisitionTime;
            }

            // A start later than the current time is an error and stops the run before any
            // acquisition. A null start compares as false here, so the run goes on.
            if (lastAcquisitionTime > context.CurrentTime)
            {
                TraceSource.TraceError(EntitiesResources.AcquisitionStartTimeError);
                return;
            }

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var timeSeriesSources = connector.GetTimeSeriesSources(context.EntityStore);

            var acquisitionResults = new List<DataConnectorAcquisitionResults>();
            StringBuilder strBuilderErrors = new();

            foreach (var timeSeriesSource in timeSeriesSources)
            {
                // Each source gets its own options covering lastAcquisitionTime to currentTime and
                // holding only that source's series.
                var dataConnectorAcquisitionOptions = new DataConnectorAcquisitionOptions(lastAcquisitionTime, currentTime, context.CancellationToken);

                dataConnectorAcquisitionOptions.TimeSeriesSources.Add(timeSeriesSource.TimeSeries);

                var dataAcuisitionTimeSeriesOptions = dataConnectorAcquisitionOptions.TimeSeriesSources.FirstOrDefault();

                //deep copy to pass time series one by one and to prevent serial exception when count == 1
                try
                {
                    var parOptions = new DataConnectorAcquisitionOptions(dataConnectorAcquisitionOptions.StartTime,
                        dataConnectorAcquisitionOptions.EndTime, dataConnectorAcquisitionOptions.CancellationToken, dataConnectorAcquisitionOptions.Progress);
                    parOptions.DeletePreviousDataSamples = dataConnectorAcquisitionOptions.DeletePreviousDataSamples;
                    parOptions.TimeSeriesSources.AddRange(new[] { dataAcuisitionTimeSeriesOptions });

                    // Acquisition goes through the data connector of the series' own source, not
                    // directly through this task's connector field.
                    acquisitionResults.Add(dataAcuisitionTimeSeriesOptions.Source.DataConnector.Acquire(executionContext, parOptions));
               
                }
                catch(Exception ex)
                {
                    // Only the message, the inner message and the series name are kept; the
                    // exception is not rethrown.
                    strBuilderErrors.AppendLine($"  - Exception : {ex.Message}");
                    strBuilderErrors.AppendLine($"    Inner exception : {ex.InnerException?.Message}");
                    strBuilderErrors.AppendLine($"    TimeSerie's name : {timeSeriesSource.TimeSeries.Name}");
                }
            }

            // Launch the request that combines the results of all the previous acquisitions.
            using (var dispatcher = context.ComputeDispatcherFactory.Create(connector.Name))
            {
                foreach (var acquisitionResult in acquisitionResults)
                {
                    // A null start is replaced by DateTimeHelper.UtcMinValueInSeconds, so the
                    // dispatcher always receives a concrete window start.
                    dispatcher.AppendObservedCompute(lastAcquisitionTime ?? DateTimeHelper.UtcMinValueInSeconds, currentTime,
                        acquisitionResult.AcquiredTimeSeries.Select(ats => ats.Instance));
                }
            }

            if(strBuilderErrors.Length > 0)
            {
                TraceSource.TraceError($"- Connector : {connector.Name} \n{strBuilderErrors}");
            }

            stopwatch.Stop();
            // The count covers successful results only, because failed series never reach
            // acquisitionResults.
            TraceSource.TraceInformation(EntitiesResources.AcquisitionFinished.FormatCurrentCulture(connector.Name, acquisitionResults.Count, stopwatch.ElapsedMilliseconds));
        }
    }
}
