using System.Threading;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Options of the current query that flow with the asynchronous calls (set per web request by the
    /// query options middleware, or per data source): the simulation whose data is read (none: real time)
    /// and the data filtering options.
    /// </summary>
    public static class InfluxAsyncQueryOptions
    {
        private static readonly AsyncLocal<int?> CurrentSimulationId = new AsyncLocal<int?>();
        private static readonly AsyncLocal<DataFilteringOptions> CurrentDataFilteringOptions = new AsyncLocal<DataFilteringOptions>();

        /// <summary>
        /// Gets the id of the simulation the current query reads, <c>null</c> for the real time.
        /// </summary>
        public static int? SimulationId => CurrentSimulationId.Value;

        /// <summary>
        /// Gets or sets the data filtering options of the current query.
        /// </summary>
        public static DataFilteringOptions DataFilteringOptions
        {
            get => CurrentDataFilteringOptions.Value;
            set => CurrentDataFilteringOptions.Value = value;
        }

        /// <summary>
        /// Sets the simulation the current query reads (<c>null</c> for the real time).
        /// </summary>
        public static void SetSimulation(int? simulationId)
        {
            CurrentSimulationId.Value = simulationId;
        }

        /// <summary>
        /// Captures the current options; disposing the returned scope gives them back.
        /// </summary>
        public static InfluxAsyncQueryOptionsScope Capture()
        {
            return new InfluxAsyncQueryOptionsScope(CurrentSimulationId.Value, CurrentDataFilteringOptions.Value);
        }

        internal static void Restore(int? simulationId, DataFilteringOptions dataFilteringOptions)
        {
            CurrentSimulationId.Value = simulationId;
            CurrentDataFilteringOptions.Value = dataFilteringOptions;
        }
    }
}
