/*
 * For each pumping station, names the high and low level time series held in
 * PumpingStationTimeSeriesLevel wrappers and gives each one the water-elevation quantity when it
 * has none. The station is then passed to UpdateEntity, even when neither step changed anything.
 */
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.AutoConfigurators
{
    /// <summary>
    /// Pumping Station auto configurator
    /// </summary>
    class PumpingStationAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        /// <summary>
        /// Configures the specified configuration version set.
        /// </summary>
        /// <param name="context">The context.</param>
        public void Configure(IAutoConfigurationVersionContext context)
        {
            var pumpingStations = context.Entities.OfType<PumpingStation>();
            foreach (var pumpingStation in pumpingStations)
            {
                ProcessHighLevel(context, pumpingStation);
                ProcessLowLevel(context, pumpingStation);
                // Runs after both level steps, so one update call carries both changes.
                context.UpdateEntity(pumpingStation);
            }
        }

        private static void ProcessHighLevel(IAutoConfigurationVersionContext context, PumpingStation pumpingStation)
        {
            // A station with no high level series, or whose series is not a level wrapper, is left
            // as it is.
            if (pumpingStation.HighLevelTimeSeries == null)
            {
                return;
            }

            if (pumpingStation.HighLevelTimeSeries is PumpingStationTimeSeriesLevel pumpingStationTimeSeriesLevel)
            {
                if (pumpingStationTimeSeriesLevel.LevelTimeSeries == null)
                {
                    return;
                }

                // The name is overwritten on every run, but the quantity is only filled in when it
                // is missing, so a quantity already set is kept.
                pumpingStationTimeSeriesLevel.LevelTimeSeries.Name = EntitiesResources.HighLevelTimeSeries;
                if (pumpingStationTimeSeriesLevel.LevelTimeSeries?.Quantity == null)
                {
                    pumpingStationTimeSeriesLevel.LevelTimeSeries.Quantity = context.GetQuantity(StandardQuantities.WaterElevation);
                }
            }
        }

        private static void ProcessLowLevel(IAutoConfigurationVersionContext context, PumpingStation pumpingStation)
        {
            if (pumpingStation.LowLevelTimeSeries == null)
            {
                return;
            }

            if (pumpingStation.LowLevelTimeSeries is PumpingStationTimeSeriesLevel pumpingStationTimeSeriesLevel)
            {
                if (pumpingStationTimeSeriesLevel.LevelTimeSeries == null)
                {
                    return;
                }

                // Same rules as the high level step, using the low level resource name.
                pumpingStationTimeSeriesLevel.LevelTimeSeries.Name = EntitiesResources.LowLevelTimeSeries;
                if (pumpingStationTimeSeriesLevel.LevelTimeSeries?.Quantity == null)
                {
                    pumpingStationTimeSeriesLevel.LevelTimeSeries.Quantity = context.GetQuantity(StandardQuantities.WaterElevation);
                }
            }
        }
    }
}
