/*
 * Base for time series managers that choose between the injected series and forecast managers and
 * those supplied by a running simulation, and that publish an event after binary samples are
 * saved. Both getters pass through GetManager, which falls back to the injected managers whenever
 * a data container is given or no simulation id is set. Derived classes use IsBinarySamples to
 * recognise the four binary value types and the protected bus and container manager to publish.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Bus;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries
{
    public abstract class InfluxTimeSeriesManagerBase
    {
        private readonly ITimeSeriesManager seriesManager;
        private readonly ITimeSeriesForecastDataManager forecastTimeSeriesManager;
        private readonly IInfluxSimulationManager influxSimulationManager;
        protected readonly IInternalEventBus internalEventBus;
        protected readonly ITimeSeriesDataContainerManager containerManager;


        protected InfluxTimeSeriesManagerBase(
            ITimeSeriesManager seriesManager,
            ITimeSeriesForecastDataManager forecastTimeSeriesManager,
            IInfluxSimulationManager influxSimulationManager,
            IInternalEventBus internalEventBus,
            ITimeSeriesDataContainerManager containerManager)
        {
            this.seriesManager = seriesManager;
            this.forecastTimeSeriesManager = forecastTimeSeriesManager;
            this.influxSimulationManager = influxSimulationManager;
            this.internalEventBus = internalEventBus;
            this.containerManager = containerManager;
        }

        public ITimeSeriesManager GetTimeSeriesManager(TimeSeriesDataContainer dataContainer)
        {
            return GetManager(dataContainer, seriesManager, f => f.GetTimeSeriesManagers(seriesManager, forecastTimeSeriesManager)
                .TimeSeriesManager);
        }

        public ITimeSeriesForecastDataManager GetTimeSeriesForecastManager(TimeSeriesDataContainer dataContainer)
        {
            return GetManager(dataContainer, forecastTimeSeriesManager, i => i.GetTimeSeriesManagers(seriesManager, forecastTimeSeriesManager)
                .TimeSeriesForecastManager);
        }

        /// <summary>
        /// customManager is invoked only when a simulation factory exists; the two getters pass it
        /// a selector that hands the factory both injected managers.
        /// </summary>
        private TManager GetManager<TManager>(
            TimeSeriesDataContainer dataContainer,
            TManager innerManager,
            Func<IInfluxSimulationTimeSeriesManagersFactory, TManager> customManager)
        {
            // An explicit container always wins: with SimulationId set and a non-null container,
            // the injected manager is still returned.
            if (dataContainer != null || !InfluxAsyncQueryOptions.SimulationId.HasValue)
                return innerManager;

            var factory = influxSimulationManager.GetSimulation(InfluxAsyncQueryOptions.SimulationId.Value)
                .TimeSeriesManagersFactory;
            // A simulation without a managers factory also falls back to the injected manager.
            return factory != null ? customManager(factory) : innerManager;
        }

        protected async Task PublishSavedBinaryDataSamplesEventAsync<TValue>(List<SavedBinaryTimeSeriesDataSamplesInfo<TValue>> savedDataSamples,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
        {
            // A null container means the default one, so the published event always names a
            // concrete container id and name.
            if (dataContainer == null)
                dataContainer = await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);
            var containerInfo = new FendaVia.Em2s.TimeSeries.DataContainers.TimeSeriesDataContainerInfo(dataContainer.Id, dataContainer.Name);
            var e = new BinaryTimeSeriesDataSamplesSaved<TValue>
            {
                SavedDataSamples = savedDataSamples,
                TimeSeriesDataContainerInfo = containerInfo
            };
            await internalEventBus.PublishAsync(e, cancellationToken);
        }

        /// <summary>
        /// Uses exact type equality: any other type argument, including a derived one, returns
        /// false.
        /// </summary>
        protected bool IsBinarySamples<TValue>()
        {
            var valueType = typeof(TValue);
            return valueType == typeof(TableField)
                || valueType == typeof(SpatialField)
                || valueType == typeof(Vector2D)
                || valueType == typeof(SpatialVector2DField);
        }
    }
}
