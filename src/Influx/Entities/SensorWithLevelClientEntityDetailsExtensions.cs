/*
 * Extension methods that each add one group to a sensor's chart and return the same sensor, so
 * that calls can be chained. The chart is the only state they share. The level, height and fault
 * methods add nothing when both of their series are null.
 */
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Entities
{
    public static class SensorWithLevelClientEntityDetailsExtensions
    {
        /// <summary>
        /// Ajoute au graphique un groupe de petite hauteur sans axe vertical.
        /// </summary>
        /// <param name="sensor">Capteur.</param>
        /// <param name="chart">Graphique.</param>
        /// <returns>Capteur.</returns>
        public static SensorWithLevel PopulateClientEntityDetailsWithRain(this SensorWithLevel sensor,
            Chart chart)
        {
            // No series is added here: the group only gets a small height and an empty vertical
            // axis.
            var chartGroup = chart.CreateGroup().SetSmallHeight();
            chartGroup.VerticalAxis.Clear();

            return sensor;
        }
        

        /// <summary>
        /// Ajoute du niveau au capteur.
        /// </summary>
        /// <param name="sensor">Capteur.</param>
        /// <param name="chart">Graphique.</param>
        /// <returns>Capteur.</returns>
        public static SensorWithLevel PopulateClientEntityDetailsWithLevel(this SensorWithLevel sensor,
            Chart chart)
        {
            // Skipping when there is neither a measured nor a modelled level keeps an empty Level
            // group off the chart.
            if (sensor.LevelTimeSeries == null && sensor.ModelLevelTimeSeries == null)
            {
                return sensor;
            }

            var chartGroup = chart.CreateGroup(EntitiesResources.Level);

            if (sensor.LevelTimeSeries != null)
            {
                // The measured series and its children are plotted only when it exists. The
                // annotations sit in the same branch because they read that series' Quantity,
                // together with the factor 1.2 and the sensor's zero elevation.
                chartGroup.CreateScalarTimeSeries(sensor.LevelTimeSeries)
                    .AddChildrenTimeSeries(chartGroup, sensor.LevelTimeSeries);
                chart.AddAnnotations(sensor.LevelThresholds, sensor.LevelTimeSeries.Quantity, 1.2, sensor.ZeroElevation);
            }

            // The modelled series is added twice, once styled as Model and once as Forecast. It
            // may still be null here when only the measured level exists.
            chartGroup.AddTimeSeries(sensor.ModelLevelTimeSeries, ChartDataStyleType.Model)
                .AddTimeSeries(sensor.ModelLevelTimeSeries, ChartDataStyleType.Forecast);

            return sensor;
        }

        /// <summary>
        /// Ajoute la hauteur au capteur.
        /// </summary>
        /// <param name="sensor">Capteur.</param>
        /// <param name="chart">Graphique.</param>
        /// <returns>Capteur.</returns>
        public static SensorWithLevel PopulateClientEntityDetailsWithHeight(this SensorWithLevel sensor,
            Chart chart)
        {
            // Same pattern as the level method, applied to the height series and height
            // thresholds.
            if (sensor.HeightTimeSeries == null && sensor.ModelHeightTimeSeries == null)
            {
                return sensor;
            }

            var chartGroup = chart.CreateGroup(EntitiesResources.Height);

            if (sensor.HeightTimeSeries != null)
            {
                chartGroup.CreateScalarTimeSeries(sensor.HeightTimeSeries)
                    .AddChildrenTimeSeries(chartGroup, sensor.HeightTimeSeries);
                chart.AddAnnotations(sensor.HeightThresholds, sensor.HeightTimeSeries.Quantity, 1.2, sensor.ZeroElevation);
            }

            chartGroup.AddTimeSeries(sensor.ModelHeightTimeSeries, ChartDataStyleType.Model)
                .AddTimeSeries(sensor.ModelHeightTimeSeries, ChartDataStyleType.Forecast);

            return sensor;
        }

        /// <summary>
        /// Ajoute les défauts et les pertes de communication au capteur.
        /// </summary>
        /// <param name="sensor">Capteur.</param>
        /// <param name="chart">Graphique.</param>
        /// <returns>Capteur.</returns>
        public static SensorWithLevel PopulateClientEntityDetailsWithFault(this SensorWithLevel sensor,
            Chart chart)
        {
            // The group is created when either series exists, so one of the two may be null when
            // it is passed on below.
            if (sensor.FaultTimeSeries == null && sensor.CommunicationFailureTimeSeries == null)
            {
                return sensor;
            }

            var externalSystemGroup = chart.CreateGroup(EntitiesResources.DefaultAndAvailabilityChartGroupName);

            // Both signals are drawn in this single group as measured step areas.
            externalSystemGroup.AddTimeSeries(sensor.FaultTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea)
                .AddTimeSeries(sensor.CommunicationFailureTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea);

            return sensor;
        }
    }
}
